/*
 * Base class for the validators here. A subclass supplies the module check and the single-product
 * check. The base runs the module check for each module the data loader factory lists, and tags
 * each message with that module's number and a readable location. It also offers a one-product
 * container, a yes/no validity test and range checks against system parameters. Data access goes
 * through the DataLoaderFactory singleton, so a check reads whatever data loader is current when
 * it runs.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;

namespace ObsaTra.Model.Validater
{
    public abstract class TaltanorValidator
    {
        /// <summary>
        /// When true, texts built with GetPrefixSerialMessage start with the product description;
        /// the constructor sets it to true.
        /// </summary>
        public bool PrintKey { get; set; }
        public string Name { get; set; }
        public FormConnectorEnum FilterFormConnectorEnum { get; set; }
        /// <summary>
        /// When false, ValidateModule leaves the messages without module information.
        /// </summary>
        internal virtual bool IsModuleData => true;

        public TaltanorValidator()
        {
            PrintKey = true;
            Name = "TaltanorValidator";
        }

        internal virtual TaltanorMessageContainer Validate()
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(GetType().Name);

            foreach (var module in DataLoaderFactory.Instance.GetModuls())
            {
                // Each module's container is added with the flag true. The outer container is
                // named after the runtime type, not after Name.
                taltanorMessageContainer.Add(ValidateModule(module.Number), true);
            }
            return taltanorMessageContainer;
        }

        internal abstract TaltanorMessageContainer Validate(short moduleNr);

        internal TaltanorMessageContainer Validate(SmartProduct smartProduct)
        {
            var container = new TaltanorMessageContainer(Name);
            // Info records the concrete validator type, while the container itself carries Name.
            container.Info = GetType().Name;
            Validate(smartProduct, container);
            return container;
        }

        internal abstract void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer = null);

        /// <summary>
        /// Builds a RangeValue from the integer range stored under rangeKey in SysParams and
        /// returns its result graded as an error. ValidateDoubleRangeValue does the same for a
        /// double range.
        /// </summary>
        internal TaltanorMessage ValidateRangeValue(string rangeKey, int value)
        {
            var rangeValue = new RangeValue(SysParams.GetRange<Range>(rangeKey), value);
            return rangeValue.Validate(MessageType.ERROR);
        }

        internal TaltanorMessage ValidateDoubleRangeValue(string rangeKey, double value)
        {
            var rangeValue = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(rangeKey), value);
            return rangeValue.Validate(MessageType.ERROR);
        }

        /// <summary>
        /// Runs the single-product check into a throwaway container and reports valid when that
        /// container reports no error.
        /// </summary>
        internal bool IsValid(SmartProduct smartProduct)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer("");
            Validate(smartProduct, container);
            return !container.HasError();
        }
        /// <summary>
        /// Empty hooks that a subclass can override to prepare for, or finish, a run over many
        /// products.
        /// </summary>
        internal virtual void BeginBulk()
        {
        }
        internal virtual void EndBulk()
        {
        }
        protected DataLoader GetDataLoader()
        {
            return DataLoaderFactory.Instance.GetDataLoader();
        }

        /// <summary>
        /// A null result from the module check is returned unchanged and skips the module
        /// assignment.
        /// </summary>
        internal TaltanorMessageContainer ValidateModule(short moduleNr)
        {
            TaltanorMessageContainer messageContainer = Validate(moduleNr);
            if (messageContainer != null && IsModuleData)
            {
                AssignModule(messageContainer, moduleNr);
            }
            return messageContainer;
        }

        private void AssignModule(TaltanorMessageContainer taltanorMessageContainer, short moduleNr)
        {
            var location = GetModuleLocation(moduleNr);
            foreach (TaltanorMessage item in taltanorMessageContainer.Messages)
            {
                item.AssignModule(moduleNr, location);
            }
        }

        /// <summary>
        /// For module 3 named Hall, this yields the Modul text, a space, "3 (Hall)" and a colon. A
        /// missing or unnamed module gives the same text without the parenthesis.
        /// </summary>
        private string GetModuleLocation(short moduleNr)
        {
            string location = Ausgabetexte.Modul + " " + moduleNr;
            Module module = GetDataLoader().GetModuleCtl().GetModule(moduleNr);
            if (module != null && !string.IsNullOrEmpty(module.Name))
            {
                location += " (" + module.Name + ")";
            }
            return location + ":";
        }
    }
}
