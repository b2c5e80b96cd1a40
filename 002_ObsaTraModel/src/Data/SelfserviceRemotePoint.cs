/*
 * Models a self-service remote point identified by module number and integer Id, with a service
 * type, a description and a parameter object whose class depends on the service type.
 * CreateParameter maps each supported type to its parameter class and falls back to an
 * unknown-parameter object; SetParameter reports that fallback instead of capturing extra
 * settings. Parameters move between instances as the JSON string from GetParameter and are parsed
 * again by SetParameter, which both Clone and Update rely on. Equality and hashing include the
 * parameter object, so every constructor sets it as its last step.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class SelfserviceRemotePoint : SmartProduct, IEquatable<SelfserviceRemotePoint>
    {
        private int _id;


        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                // Assigning Id also writes Key1.KeyInt32 of the inherited key.
                this._dBKey.Key1.KeyInt32 = value;
            }
        }

        public SelfserviceRemotePointEnum ServiceType { get; private set; }


        public SelfserviceRemotePointParameter SelfserviceRemotePointParameter { get; private set; }



        public string Description { get; set; }


        /// <summary>
        /// Recomputed from the service type on every read and skipped by JSON, so it is never
        /// stored or loaded.
        /// </summary>
        [JsonIgnore]
        public SelfserviceBillingModelEnum BillingModel => MuxSelfServiceRemotePoint.GetBillingModel(ServiceType);

        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                // The module constructor and the parameterless constructor assign Int32.MinValue;
                // points with that id show a placeholder instead of their description.
                if (Id != Int32.MinValue)
                {
                    return Description + " (" + Util.EnumTranslate(ServiceType) + ")";
                }
                else
                {
                    return "SelfserviceRemotePoint ?";
                }
            }
        }

        /// <summary>
        /// Sets the same defaults as the module constructor, except that the module number is
        /// Int16.MinValue.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public SelfserviceRemotePoint() // Konstruktor für Json-Parser ohne Parameter
        {
            ModuleNr = Int16.MinValue; // bewusst ungültig
            Id = int.MinValue; // bewusst ungültig

            ServiceType = SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL;
            this.Description = "";
            this.SetParameter(string.Empty);
        }

        public SelfserviceRemotePoint(short moduleNr)
        {
            ModuleNr = moduleNr;
            Id = int.MinValue; // bewusst ungültig

            // ServiceType must be set before SetParameter, because CreateParameter picks the
            // parameter class from it; SA_PRE_ORDER_LOCAL maps to the plain base parameter class.
            ServiceType = SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL;
            this.Description = "";
            this.SetParameter(string.Empty);
        }

        public SelfserviceRemotePoint(short moduleNr, int id, SelfserviceRemotePointEnum selfserviceRemotePointEnum)
        {
            ModuleNr = moduleNr;
            Id = id;
            ServiceType = selfserviceRemotePointEnum;
            this.Description = "";
            this.SetParameter(string.Empty);
        }

        public void ChangeServiceType(SelfserviceRemotePointEnum selfserviceRemotePointEnum, string parameters)
        {
            // Type first, then parameters: SetParameter reads the new ServiceType to pick the
            // parameter class, so swapping these two lines would parse the parameters for the old
            // type.
            this.ServiceType = selfserviceRemotePointEnum;
            this.SetParameter(parameters);
        }

        public string GetParameter()
        {
            return this.SelfserviceRemotePointParameter.ToJson();
        }

        public void SetParameter(string parameters)
        {
            // Replaces the parameter object entirely. For an unsupported type the result is the
            // unknown-parameter object and only the report runs; for supported types the raw
            // string is also passed to CaptureUnknownParameters.
            this.SelfserviceRemotePointParameter = CreateParameter(this.ServiceType, parameters);

            if (this.SelfserviceRemotePointParameter is SelfserviceRemotePointParameterUnknown)
            {
                MuxSelfServiceRemotePoint.ReportUnsupportedServiceType(this.ServiceType, "SetParameter");
            }
            else
            {
                this.SelfserviceRemotePointParameter.CaptureUnknownParameters(parameters);
            }
        }

        internal static Boolean IsServiceTypeSupported(SelfserviceRemotePointEnum serviceType)
        {
            // Builds a throwaway parameter from an empty string only to see which branch
            // CreateParameter takes; nothing is reported.
            return !(CreateParameter(serviceType, string.Empty) is SelfserviceRemotePointParameterUnknown);
        }

        private static SelfserviceRemotePointParameter CreateParameter(SelfserviceRemotePointEnum serviceType, string parameters)
        {
            // Each listed enum value gets its own parameter class, and any value not listed falls
            // to the default branch.
            switch (serviceType)
            {
                case SelfserviceRemotePointEnum.SA_WALLET: return new SelfserviceRemotePointParameterSaWallet(parameters);
                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK: return new SelfserviceRemotePointParameterRemoteFeedback(parameters);
                case SelfserviceRemotePointEnum.TIPOS: return new SelfserviceRemotePointParameterTipos(parameters);
                case SelfserviceRemotePointEnum.ZVT: return new SelfserviceRemotePointParameterZvt(parameters);
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION: return new SelfserviceRemotePointParameterZvtPreAuthentification(parameters);
                case SelfserviceRemotePointEnum.MDB: return new SelfserviceRemotePointParameterMdb(parameters);
                case SelfserviceRemotePointEnum.SA_SIGNAL: return new SelfserviceRemotePointParameterSaSignal(parameters);
                case SelfserviceRemotePointEnum.SA_TICKET: return new SelfserviceRemotePointParameterSaTicket(parameters);
                case SelfserviceRemotePointEnum.MYCOMPANEE: return new SelfserviceRemotePointParameterMyCompanee(parameters);
                case SelfserviceRemotePointEnum.FISKALTRUST: return new SelfserviceRemotePointParameterFiskaltrust(parameters);
                case SelfserviceRemotePointEnum.NOVACOM: return new SelfserviceRemotePointParameterNovacom(parameters);
                case SelfserviceRemotePointEnum.CASABLANCA: return new SelfserviceRemotePointParameterCasablanca(parameters);
                case SelfserviceRemotePointEnum.WINHOTEL: return new SelfserviceRemotePointParameterWinhotel(parameters);
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE: return new SelfserviceRemotePointParameterSaPreOrderRemote(parameters);
                case SelfserviceRemotePointEnum.IBELSA: return new SelfserviceRemotePointParameterIbelsa(parameters);           
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL: return new SelfserviceRemotePointParameter(parameters);
                default: return new SelfserviceRemotePointParameterUnknown(serviceType, parameters);
            }
        }

        public static SelfserviceRemotePoint Clone(SelfserviceRemotePoint item)
        {
            if (item == null)
            {
                return null;
            }
            // The constructor sets module, id and type. Update copies the description and parses
            // the source parameters, and the final SetParameter parses the same JSON again. The
            // copy ends up with its own parameter object built from that JSON, not a shared one.
            var clone = new SelfserviceRemotePoint(item.ModuleNr, item.Id, item.ServiceType);
            clone.Update(item);
            clone.SetParameter(item.GetParameter());
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as SelfserviceRemotePoint);

        public bool Equals(SelfserviceRemotePoint other)
        {
            // Parameters are compared with the parameter class's Equals; ModuleNr is not compared.
            return other != null &&
                   Id == other.Id &&
                   ServiceType == other.ServiceType &&
                   Description == other.Description &&
                   this.SelfserviceRemotePointParameter.Equals(other.SelfserviceRemotePointParameter);
        }

        public override int GetHashCode()
        {
            int hashCode = 164206052;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + ServiceType.GetHashCode();
            hashCode = hashCode * -1521134295 + this.SelfserviceRemotePointParameter.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            return hashCode;
        }



        internal void Update(SelfserviceRemotePoint selfserviceRemotePoint)
        {
            // Keeps this instance's own ServiceType and re-parses only the other point's parameter
            // JSON for it, so the service type itself is not copied.
            ChangeServiceType(ServiceType, selfserviceRemotePoint.GetParameter());
            Description = selfserviceRemotePoint.Description;
        }

        internal override string GetTechnicalDescription()
        {
            if (Id != Int32.MinValue)
            {
                return $"SelfserviceRemotePoint {Id}";
            }
            else
            {
                return "SelfserviceRemotePoint ?";
            }
        }

        internal override string GetTopInfo()
        {
            return Description;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            // Shows the translated name of the service type.
            return Util.EnumTranslate(ServiceType);
        }
    }
}
