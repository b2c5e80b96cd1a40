/*
 * Records which of three usage roles a module has, admin, single or multi, as three flags that
 * only code in the class or its assembly can change. Each SetUsability method sets exactly one
 * flag true and clears the other two, while Clone and Update copy all three flags as they stand.
 */
using ObsaTra.Model;

namespace ObsaTra.Model.Domain
{

    public class ModuleDomainState
    {

        public bool IsAdminModule 
        {
            get;
            private set;
        }

        public bool IsSingleModule 
        {
            get;
            private set;
        }

        public bool IsMultiModule 
        {
            get;
            private set;
        }


        /// <summary>
        /// A new instance starts with all three flags false until one of the SetUsability methods
        /// or Update is called.
        /// </summary>
        public ModuleDomainState(short moduleNr)
        {
        }

        
        /// <summary>
        /// Returns null for null input; otherwise it returns a separate instance with the same
        /// three flags, so later changes to one copy do not reach the other.
        /// </summary>
        public static ModuleDomainState Clone(ModuleDomainState item)
        {
            if (item == null) return null;

            return new ModuleDomainState(0)
            {
                IsAdminModule = item.IsAdminModule,
                IsSingleModule = item.IsSingleModule,
                IsMultiModule = item.IsMultiModule
            };
        }


        /// <summary>
        /// Copies the three flag values rather than replacing the object, so anyone holding this
        /// instance sees the new state.
        /// </summary>
        internal void Update(ModuleDomainState moduleDomainState)
        {
            this.IsAdminModule = moduleDomainState.IsAdminModule;
            this.IsSingleModule = moduleDomainState.IsSingleModule;
            this.IsMultiModule = moduleDomainState.IsMultiModule;
        }

        internal void SetUsabilityAdmin()
        {
            this.IsAdminModule = true;
            this.IsSingleModule = false;
            this.IsMultiModule = false;
        }

        internal void SetUsabilitySingle()
        {
            this.IsAdminModule = false;
            this.IsSingleModule = true;
            this.IsMultiModule = false;
        }

        internal void SetUsabilityMulti()
        {
            this.IsAdminModule = false;
            this.IsSingleModule = false;
            this.IsMultiModule = true;
        }

    }

}
