using System;
using System.Collections.Generic;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Mail server account (SMTP host, port, authentication, user, password and sender) that the
    /// recipients send through.
    /// </summary>
    [Serializable]
    public class EmailAccount : SmartProduct, IEquatable<EmailAccount>
    {
        private int _id;

        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                // Keeps the first DB key element equal to Id.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public string Host { get; set; }
        public string Sender { get; set; }
        public string Auth { get; set; }
        public string User { get; set; }

        /// <summary>
        /// The password as it is stored in the module file; set through SetPassword.
        /// </summary>
        public string Password { get; private set; }

        public int Port { get; set; }

        public EmailAccount()
        {
            // Int32.MinValue marks an account that has no id yet.
            Id = Int32.MinValue;
        }

        public EmailAccount(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Sets the password. fromInput is true for a value typed in a mask and false for one read
        /// from the database; both are kept as given, so the mask and the file show the same text.
        /// </summary>
        public void SetPassword(string password, bool fromInput)
        {
            Password = password;
        }

        /// <summary>
        /// The default account is the first one of the loaded accounts, the one that
        /// EmailAccountCtl.GetDefaultEmailAccount hands out.
        /// </summary>
        public bool IsDefaultAccount()
        {
            EmailAccount defaultEmailAccount = DataLoaderFactory.Instance.GetDataLoader().GetEmailAccountCtl().GetDefaultEmailAccount();
            return defaultEmailAccount != null && defaultEmailAccount.DBKey.Equals(DBKey);
        }

        public static EmailAccount Clone(EmailAccount item)
        {
            if (item == null) { return null; }
            var clone = new EmailAccount(item.Id) { ModuleNr = item.ModuleNr };
            clone.Update(item);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as EmailAccount);

        public bool Equals(EmailAccount other)
        {
            return other != null &&
                   Id == other.Id &&
                   Host == other.Host &&
                   Sender == other.Sender &&
                   Auth == other.Auth &&
                   User == other.User &&
                   Password == other.Password &&
                   Port == other.Port;
        }

        public override int GetHashCode()
        {
            int hashCode = 1041269383;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Sender);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Auth);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(User);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            return hashCode;
        }

        internal void Update(EmailAccount other)
        {
            Host = other.Host;
            Sender = other.Sender;
            Auth = other.Auth;
            User = other.User;
            Password = other.Password;
            Port = other.Port;
        }

        internal override string GetTechnicalDescription()
        {
            return "EmailAccount " + Sender + " (" + Host + ":" + Port.ToString() + ")";
        }

        internal override string GetTopInfo()
        {
            return Sender;
        }
    }
}
