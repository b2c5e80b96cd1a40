using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Mail address that gets the mails of one action (EmailActionEnum value) through one account.
    /// </summary>
    [Serializable]
    public class EmailRecipient : SmartProduct, IEquatable<EmailRecipient>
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

        public string Email { get; set; }

        public int EmailAction { get; set; }

        public EmailAccount EmailAccount { get; private set; }

        public EmailRecipient()
        {
            // Int32.MinValue marks a recipient that has no id yet.
            Id = Int32.MinValue;
        }

        public EmailRecipient(int id)
        {
            Id = id;
        }

        public void SetEmailAccount(EmailAccount emailAccount)
        {
            EmailAccount = emailAccount;
        }

        /// <summary>
        /// The clone shares the account object with the original.
        /// </summary>
        public static EmailRecipient Clone(EmailRecipient item)
        {
            if (item == null) { return null; }
            var clone = new EmailRecipient(item.Id) { ModuleNr = item.ModuleNr };
            clone.Update(item);
            clone.SetEmailAccount(item.EmailAccount);
            return clone;
        }

        public override bool Equals(object obj) => Equals(obj as EmailRecipient);

        /// <summary>
        /// The account is compared by its key.
        /// </summary>
        public bool Equals(EmailRecipient other)
        {
            return other != null &&
                   Id == other.Id &&
                   Email == other.Email &&
                   EmailAction == other.EmailAction &&
                   DBUtilities.DBKeyEquals(EmailAccount, other.EmailAccount);
        }

        public override int GetHashCode()
        {
            int hashCode = -1676728671;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Email);
            hashCode = hashCode * -1521134295 + EmailAction.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(EmailAccount);
            return hashCode;
        }

        /// <summary>
        /// The account link is not copied here; the reservoir sets it with SetEmailAccount.
        /// </summary>
        internal void Update(EmailRecipient other)
        {
            Email = other.Email;
            EmailAction = other.EmailAction;
        }

        internal override string GetTechnicalDescription()
        {
            return "EmailRecipient " + Email;
        }

        internal override string GetTopInfo()
        {
            return Email;
        }
    }
}
