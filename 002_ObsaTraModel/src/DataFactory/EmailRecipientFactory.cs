/*
 * Keeps EmailRecipients rows, each linking an email address and an action number to an email
 * account, on the CONFIG_GLOBAL connection. Loading creates an EmailAccount holding only the
 * ACCOUNTID value, so fuller account data must come from elsewhere. UpdateData writes int.MinValue
 * when no account is set, while AddData reads the account id directly.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class EmailRecipientFactory : SmartFactory
    {
        public EmailRecipientFactory()
            : base()
        {
            sqlSelectText = "SELECT * FROM EmailRecipients";
        }

        /// <summary>
        /// EmailAction stays a plain integer read from ACTIONID with no mapping applied.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            EmailRecipient emailRecipient = new EmailRecipient();
            emailRecipient.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            emailRecipient.Email = GetStringFieldValue(sQLiteDataReader, "EMAIL");
            emailRecipient.EmailAction = GetInt32FieldValue(sQLiteDataReader, "ACTIONID");
            // This account object is built from the id alone; host, sender and the other settings
            // are not loaded here.
            emailRecipient.SetEmailAccount(new EmailAccount(GetInt32FieldValue(sQLiteDataReader, "ACCOUNTID")));
            return emailRecipient;
        }

        /// <summary>
        /// The row is found through dbKey.Key1, and action, account and email are rewritten from
        /// the recipient.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1; // no success
            EmailRecipient emailRecipient = (EmailRecipient)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(connectionCommand, "EmailRecipients", false);
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("actionId", emailRecipient.EmailAction, false);
                // With no account set, int.MinValue is stored as the account id in place of a real
                // id.
                if (emailRecipient.EmailAccount == null)
                {
                    sqlCommandGenerator.AddParameterInt32("accountId", int.MinValue, false);
                }
                else
                {
                    sqlCommandGenerator.AddParameterInt32("accountId", emailRecipient.EmailAccount.Id, false);
                }
                sqlCommandGenerator.AddParameterString("email", emailRecipient.Email, false);

                retVal = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// AddData has no null branch, so the recipient must have an EmailAccount set before it is
        /// inserted.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            EmailRecipient emailRecipient = (EmailRecipient)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = @"INSERT INTO EmailRecipients (actionId, accountId, email) VALUES " +
                                                                           "(:actionId, :accountId, :email)";

                connectionCommand.Parameters.Add("actionId", System.Data.DbType.Int32).Value = emailRecipient.EmailAction;
                // The account id is read straight from EmailAccount, unlike UpdateData, which
                // checks for null first.
                connectionCommand.Parameters.Add("accountId", System.Data.DbType.Int32).Value = emailRecipient.EmailAccount.Id;
                connectionCommand.Parameters.Add("email", System.Data.DbType.String).Value = emailRecipient.Email;

                retVal = connectionCommand.ExecuteNonQuery();
                if (retVal != -1)
                {
                    emailRecipient.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "EmailRecipients", "id");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes by emailRecipient.Id, the value set on load or after a successful insert.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            EmailRecipient emailRecipient = (EmailRecipient)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = "DELETE FROM EmailRecipients WHERE id=:id";

                connectionCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = emailRecipient.Id;

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }
    }
}
