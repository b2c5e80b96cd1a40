/*
 * Builds the text of one parameterised SQLite UPDATE or INSERT statement for one table and fills
 * the parameters of the caller's command to match. A caller creates the generator with a command
 * and a table name, calls the AddParameter overloads once per column, then calls GetUpdateCommand
 * or GetInsertCommand. The constructor flag createInsert picks the mode: column text goes either
 * into a SET list or into an INSERT column list with a matching VALUES list, while WHERE
 * conditions collect separately. Null or MinValue sentinels become a literal NULL instead of a
 * parameter, and are refused for WHERE columns.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace ObsaTra.Model
{
    internal class SqlCommandGenerator
    {

        /// <summary>
        /// The caller's command; parameters are added to it as columns arrive, and the finished
        /// statement text is written into it.
        /// </summary>
        private readonly SQLiteCommand command;
        private readonly String tableName;
        /// <summary>
        /// Holds the "col=:col" pairs joined by ", " for UPDATE mode.
        /// </summary>
        private readonly StringBuilder setStringBuilder;
        /// <summary>
        /// Holds the bare column names for INSERT mode, while valuesStringBuilder holds the
        /// matching ":col" or null entries in the same order.
        /// </summary>
        private readonly StringBuilder insertStringBuilder;
        private readonly StringBuilder valuesStringBuilder;
        /// <summary>
        /// Holds "col=:_col" conditions joined by " AND ", used by GetUpdateCommand.
        /// </summary>
        private readonly StringBuilder whereStringBuilder;
        private readonly Boolean createInsert;
        /// <summary>
        /// Set by AddParameter once any WHERE parameter is added, so GetUpdateCommand can refuse an
        /// UPDATE that lost its conditions.
        /// </summary>
        private Boolean whereRequested = false;
        private readonly Boolean writeLog;

        public SqlCommandGenerator(SQLiteCommand command, String tableName, Boolean createInsert = false, Boolean writeLog = true)
        {
            this.command = command;
            this.writeLog = writeLog;
            this.tableName = tableName;
            this.createInsert = createInsert;
            setStringBuilder = new StringBuilder();
            whereStringBuilder = new StringBuilder();
            insertStringBuilder = new StringBuilder();
            valuesStringBuilder = new StringBuilder();
        }

        internal void AddParameterInt32(String parameterName)
        {
            AddParameterInt32(parameterName, null, false);
        }

        internal void AddParameterInt32(String parameterName, Int32? value)
        {
            AddParameterInt32(parameterName, value, false);
        }

        /// <summary>
        /// Null or Int32.MinValue both count as "no value" and write a literal NULL with no
        /// parameter; a WHERE use throws first via CheckWhereNotNull.
        /// </summary>
        internal void AddParameterInt32(String parameterName, Int32? value, Boolean usedAsWhere)
        {
            if (value == null || value == Int32.MinValue)
            {
                CheckWhereNotNull(parameterName, usedAsWhere);
                AppendStringBuilderNULL(parameterName);
            }
            else
            {
                AppendStringBuilder(parameterName, usedAsWhere);
                AddParameter(parameterName, DbType.Int32, value, usedAsWhere);
                if (usedAsWhere)
                    command.Parameters.Add("_" + parameterName, DbType.Int32).Value = value;
                else
                    command.Parameters.Add(parameterName, DbType.Int32).Value = value;
            }
            
        }

        internal void AddParameterInt64(String parameterName, Int64? value)
        {
            AddParameterInt64(parameterName, value, false);
        }

        /// <summary>
        /// Int64.MinValue is treated like null here, the same sentinel rule as the Int32 overload.
        /// </summary>
        internal void AddParameterInt64(String parameterName, Int64? value, Boolean usedAsWhere)
        {
            if (value == null || value == Int64.MinValue)
            {
                CheckWhereNotNull(parameterName, usedAsWhere);
                AppendStringBuilderNULL(parameterName);
            }
            else
            {
                AppendStringBuilder(parameterName, usedAsWhere);
                AddParameter(parameterName, DbType.Int64, value, usedAsWhere);
            }

        }

        internal void AddParameterString(String parameterName, String value)
        {
            AddParameterString(parameterName, value, false);
        }

        /// <summary>
        /// Strings have no sentinel, so a null string is bound as a parameter value rather than
        /// written as a literal NULL.
        /// </summary>
        internal void AddParameterString(String parameterName, String value, Boolean usedAsWhere)
        {
            AppendStringBuilder(parameterName, usedAsWhere);
            AddParameter(parameterName, DbType.String, value, usedAsWhere);
        }

        internal void AddParameterString(String parameterNameKey, String parameterNameValue, String value)
        {
            AddParameterString(parameterNameKey, parameterNameValue, value, false);
        }

        /// <summary>
        /// Lets the column name and the placeholder name differ, e.g. key "Name" and value
        /// "NewName" give "Name=:NewName" in UPDATE mode, or column Name with value :NewName in
        /// INSERT mode.
        /// </summary>
        internal void AddParameterString(String parameterNameKey, String parameterNameValue, String value, Boolean usedAsWhere)
        {
            AppendStringBuilder(parameterNameKey, parameterNameValue, usedAsWhere);
            AddParameter(parameterNameValue, DbType.String, value, usedAsWhere);
        }

        internal void AddParameterDateTime(String parameterName, DateTime value)
        {
            AddParameterDateTime(parameterName, value, false);
        }

        /// <summary>
        /// DateTime.MinValue is the sentinel for "no date", since this overload takes a
        /// non-nullable DateTime.
        /// </summary>
        internal void AddParameterDateTime(String parameterName, DateTime value, Boolean usedAsWhere)
        {
            if (value == DateTime.MinValue)
            {
                CheckWhereNotNull(parameterName, usedAsWhere);
                AppendStringBuilderNULL(parameterName);
            }
            else
            {
                AppendStringBuilder(parameterName, usedAsWhere);
                AddParameter(parameterName, DbType.DateTime, value, usedAsWhere);
            }
        }

        internal void AddParameterDouble(String parameterName, Double? value)
        {
            AddParameterDouble(parameterName, value, false);
        }

        /// <summary>
        /// Int32.MinValue is accepted as a sentinel too, so a double holding -2147483648 is written
        /// as NULL.
        /// </summary>
        internal void AddParameterDouble(String parameterName, Double? value, Boolean usedAsWhere)
        {
            if (value == null || value == Double.MinValue || value == Int32.MinValue)
            {
                CheckWhereNotNull(parameterName, usedAsWhere);
                AppendStringBuilderNULL(parameterName);
            }
            else
            {
                AppendStringBuilder(parameterName, usedAsWhere);
                AddParameter(parameterName, DbType.Double, value, usedAsWhere);
            }
        }

        internal void AddParameterBoolean(String parameterName, Boolean value)
        {
            AddParameterBoolean(parameterName, value, false);
        }

        internal void AddParameterBoolean(String parameterName, Boolean value, Boolean usedAsWhere)
        {
            AppendStringBuilder(parameterName, usedAsWhere);
            AddParameter(parameterName, DbType.Boolean, value, usedAsWhere);
        }

        /// <summary>
        /// Runs before any text is appended, so a refused WHERE column leaves the builders
        /// unchanged for that column.
        /// </summary>
        private void CheckWhereNotNull(String parameterName, Boolean usedAsWhere)
        {
            if (usedAsWhere)
                throw new InvalidOperationException("SqlCommandGenerator: WHERE-Feld '" + parameterName + "' der Tabelle " + tableName + " ist NULL - UPDATE verweigert.");
        }

        /// <summary>
        /// WHERE parameters get an "_" prefix so one column can appear in both SET and WHERE with
        /// different values without a name clash, e.g. "Id=:Id" and "Id=:_Id".
        /// </summary>
        private void AddParameter(String parameterName, DbType dbType, Object value, Boolean usedAsWhere)
        {
            if (usedAsWhere)
            {
                whereRequested = true;
                command.Parameters.Add("_" + parameterName, dbType).Value = value;
            }
            else
                command.Parameters.Add(parameterName, dbType).Value = value;
        }

        /// <summary>
        /// Adds the separator only when the target builder already has content, so the first entry
        /// has no leading ", " or " AND ".
        /// </summary>
        private void AppendStringBuilder(String parameterName, Boolean usedAsWhere)
        {
            StringBuilder _stringbuilder = GetStringBuilder(usedAsWhere);
            if (_stringbuilder.Length != 0)
            {
                if (usedAsWhere)
                    _stringbuilder.Append(" AND ");
                else
                {
                    _stringbuilder.Append(", ");
                    valuesStringBuilder.Append(", ");
                }
            }
            _stringbuilder.Append(parameterName);
            // In INSERT mode only the column name goes to the column list, and its ":name"
            // placeholder goes to the values list.
            if (!createInsert)
            {
                _stringbuilder.Append("=:");
                if (usedAsWhere)
                    _stringbuilder.Append("_" + parameterName);
                else
                    _stringbuilder.Append(parameterName);
            }
            if (createInsert)
            {
                valuesStringBuilder.Append(":").Append(parameterName);
            }
        }

        /// <summary>
        /// Used only for SET or INSERT columns, since WHERE callers have already thrown in
        /// CheckWhereNotNull.
        /// </summary>
        private void AppendStringBuilderNULL(String parameterName)
        {
            StringBuilder _stringbuilder = GetStringBuilder(false);
            if (_stringbuilder.Length != 0)
            {
                _stringbuilder.Append(", ");
                valuesStringBuilder.Append(", ");
            }
            _stringbuilder.Append(parameterName);
            if (!createInsert)
            {
                _stringbuilder.Append("=");
                _stringbuilder.Append("NULL");
            }
            else
                valuesStringBuilder.Append("null");
        }

        /// <summary>
        /// Same layout as the single-name overload, but the placeholder uses parameterNameWert
        /// while the column text uses parameterName.
        /// </summary>
        private void AppendStringBuilder(String parameterName, String parameterNameWert, Boolean usedAsWhere)
        {
            StringBuilder _stringbuilder = GetStringBuilder(usedAsWhere);
            if (_stringbuilder.Length != 0)
            {
                if (usedAsWhere)
                    _stringbuilder.Append(" AND ");
                else
                {
                    _stringbuilder.Append(", ");
                    if (createInsert)
                        valuesStringBuilder.Append(", ");
                }
            }

            if (usedAsWhere)
            {
                _stringbuilder.Append(parameterName);
                _stringbuilder.Append("=:");
                _stringbuilder.Append("_" + parameterNameWert);
            }
            else if (createInsert)
            {
                _stringbuilder.Append(parameterName);
                valuesStringBuilder.Append(":").Append(parameterNameWert);
            }
            else
            {
                _stringbuilder.Append(parameterName);
                _stringbuilder.Append("=:");
                _stringbuilder.Append(parameterNameWert);
            }
        }

        /// <summary>
        /// WHERE wins over the mode flag, so a WHERE column goes to whereStringBuilder even in
        /// INSERT mode.
        /// </summary>
        private StringBuilder GetStringBuilder(Boolean usedAsWhere)
        {
            if (usedAsWhere)
            {
                return whereStringBuilder;
            }
            else if (createInsert)
            {
                return insertStringBuilder;
            }
            else
            {
                return setStringBuilder;
            }
        }

        /// <summary>
        /// Example: AddParameterString("Name","x") then AddParameterInt64("Id",5,true) on table T
        /// give "UPDATE T SET Name=:Name WHERE Id=:_Id".
        /// </summary>
        public SQLiteCommand GetUpdateCommand()
        {
            StringBuilder _updateStringBuilder = new StringBuilder();
            _updateStringBuilder.Append("UPDATE ");
            _updateStringBuilder.Append(tableName);
            _updateStringBuilder.Append(" SET ");
            _updateStringBuilder.Append(setStringBuilder);
            // Without any WHERE entry the UPDATE has no condition and applies to every row of the
            // table.
            if (whereStringBuilder.Length != 0)
            {
                _updateStringBuilder.Append(" WHERE ");
                _updateStringBuilder.Append(whereStringBuilder);
            }
            else if (whereRequested)
                throw new InvalidOperationException("SqlCommandGenerator: UPDATE " + tableName + " ohne WHERE verweigert.");
            // The command's text is overwritten on each call, while its parameters stay as the Add
            // calls left them.
            command.CommandText = _updateStringBuilder.ToString();

            LogSqlCommand(command);

            return command;
        }

        /// <summary>
        /// Builds a readable copy of the statement by replacing each ":name" placeholder with the
        /// parameter's value text, writing "NULL" for a null value; the command itself is not
        /// changed.
        /// </summary>
        private void LogSqlCommand(SQLiteCommand command)
        {
            // Nothing is built or written unless this instance was created with writeLog and the
            // log level is at or below BASIC.
            if (writeLog && LogWriter.Instance.LogLevel <= MessageType.BASIC)
            {
                string sql = command.CommandText;

                foreach (SQLiteParameter item in command.Parameters)
                {
                    string value = item.Value == null ? "NULL" : item.Value.ToString();

                    if (IsSecretParameter(item.ParameterName))
                    {
                        value = "***";
                    }

                    // WHERE placeholders are matched by their full name with the "_" prefix, since
                    // that prefix is part of the stored parameter name.
                    sql = sql.Replace(":" + item.ParameterName, value);
                }

                LogWriter.Instance.Log(MessageType.BASIC, "Geplanter Update SQL: " + sql);
            }
        }

        /// <summary>
        /// Name fragments whose parameters are masked as "***" in the log.
        /// </summary>
        private static readonly string[] SecretParameterParts = new string[]
        {
            "password",
            "passwd",
            "pwd",
            "pin",
            "secret",
            "token"
        };

        private static bool IsSecretParameter(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return false;
            }

            foreach (string part in SecretParameterParts)
            {
                // Matches case-insensitively anywhere in the name, so "UserPwdHash" is masked
                // through "pwd".
                if (parameterName.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: AddParameterString("Name","x") and AddParameterInt64("Nr",null) on table T give
        /// "INSERT INTO T ( Name, Nr )  VALUES ( :Name, null ) ". Unlike GetUpdateCommand, this
        /// method writes no log entry.
        /// </summary>
        public SQLiteCommand GetInsertCommand()
        {
            StringBuilder _insertStringBuilder = new StringBuilder();
            _insertStringBuilder.Append("INSERT INTO ");
            _insertStringBuilder.Append(tableName);
            _insertStringBuilder.Append(" ( ");
            _insertStringBuilder.Append(insertStringBuilder);
            _insertStringBuilder.Append(" ) ");
            _insertStringBuilder.Append(" VALUES ( ");
            _insertStringBuilder.Append(valuesStringBuilder);
            _insertStringBuilder.Append(" ) ");
            command.CommandText = _insertStringBuilder.ToString();
            return command;
        }
    }
}
