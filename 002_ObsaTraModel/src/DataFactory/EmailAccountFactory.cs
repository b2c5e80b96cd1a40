/*
 * Stores SMTP-style account settings from the EmailAccounts table on the CONFIG_GLOBAL connection
 * and turns each row into an EmailAccount. Loading passes the stored password through SetPassword,
 * while writing binds the Password property, so the two paths must agree on the form held in the
 * column. AddData copies the generated id onto the account, and DeleteData removes a row by that
 * Id.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class EmailAccountFactory : SmartFactory
    {
        public EmailAccountFactory()
            : base()
        {
            sqlSelectText = "SELECT * FROM EmailAccounts";
        }

        /// <summary>
        /// Builds one account from the current reader row; every column named here must be returned
        /// by the SELECT *.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            EmailAccount emailAccount = new EmailAccount();
            emailAccount.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            emailAccount.Host = GetStringFieldValue(sQLiteDataReader, "HOST");
            emailAccount.Sender = GetStringFieldValue(sQLiteDataReader, "SENDER");
            emailAccount.Auth = GetStringFieldValue(sQLiteDataReader, "AUTH");
            emailAccount.User = GetStringFieldValue(sQLiteDataReader, "USER");
            // The password is set through SetPassword with false and not by assigning a property
            // like the other fields.
            emailAccount.SetPassword(GetStringFieldValue(sQLiteDataReader, "PASSWORD"), false);
            emailAccount.Port = GetInt32FieldValue(sQLiteDataReader, "PORT");
            return emailAccount;
        }

        /// <summary>
        /// The target row is taken from dbKey.Key1, and all six settings are rewritten from the
        /// object.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1; // no success
            EmailAccount emailAccount = (EmailAccount)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(connectionCommand, "EmailAccounts", false);
                // Only the id parameter is passed with true, the one drawn from the key and not
                // from the account's fields.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterString("host", emailAccount.Host, false);
                sqlCommandGenerator.AddParameterString("sender", emailAccount.Sender, false);
                sqlCommandGenerator.AddParameterString("auth", emailAccount.Auth, false);
                sqlCommandGenerator.AddParameterString("user", emailAccount.User, false);
                sqlCommandGenerator.AddParameterString("password", emailAccount.Password, false);
                sqlCommandGenerator.AddParameterInt32("port", emailAccount.Port, false);

                retVal = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// Inserts without an id so the database assigns it; host, sender, auth, user, password and
        /// port are bound by name.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            EmailAccount emailAccount = (EmailAccount)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // In SQLite the column names are case-insensitive, so the lower-case names here
                // match the upper-case names read in NewSmartProduct.
                connectionCommand.CommandText = @"INSERT INTO EmailAccounts (host, sender, auth, user, password, port) VALUES " +
                                                                           "(:host, :sender, :auth, :user, :password, :port)";

                connectionCommand.Parameters.Add("host", System.Data.DbType.String).Value = emailAccount.Host;
                connectionCommand.Parameters.Add("sender", System.Data.DbType.String).Value = emailAccount.Sender;
                connectionCommand.Parameters.Add("auth", System.Data.DbType.String).Value = emailAccount.Auth;
                connectionCommand.Parameters.Add("user", System.Data.DbType.String).Value = emailAccount.User;
                connectionCommand.Parameters.Add("password", System.Data.DbType.String).Value = emailAccount.Password;
                connectionCommand.Parameters.Add("port", System.Data.DbType.Int32).Value = emailAccount.Port;

                retVal = connectionCommand.ExecuteNonQuery();
                // The id is read back only when ExecuteNonQuery did not return -1.
                if (retVal != -1)
                {
                    emailAccount.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "EmailAccounts", "id");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes by emailAccount.Id, so an account that was never loaded or inserted carries no
        /// matching row id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            EmailAccount emailAccount = (EmailAccount)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = "DELETE FROM EmailAccounts WHERE id=:id";

                connectionCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = emailAccount.Id;

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }
    }
}
