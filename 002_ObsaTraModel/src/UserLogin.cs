/*
 * Tracks one user's credentials and login timing through a lazily created singleton. The singleton
 * loads the user name and password from ObsaTraConfig, keeps a first-use date in a hidden file in
 * the user profile, and keeps the date of the last successful login in the config. LoginApi asks
 * PwaApi to check the credentials; on SUCCESS it stores today's date in the config, saves the
 * config and writes a marker character into the hidden file. LoginNessesery and DaysSinceLastLogin
 * read the config date, while DaysSinceUsingProgramm and NoLoginSinceFirstUse read the hidden
 * file. Dates are kept as yyyyMMdd integers and converted by DateToInt and IniToDate.
 */
using ObsaTra.Model;
using ObsaTra.Model.PWA;

namespace ObsaTra.Model
{
    internal class UserLogin
    {
        /// <summary>
        /// Created on the first access to Instance and reused after that.
        /// </summary>
        private static UserLogin instance = null;

        private readonly string smcFileName = ".smc"; //Versteckte Datei für das erste Nutzungsdatum.

        private readonly string smcDirectoryPath =
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        /// <summary>
        /// Full path of the hidden file: a 7-character prefix, an 8-digit yyyyMMdd date and a
        /// 3-character suffix, 18 characters in all.
        /// </summary>
        private readonly string smcFilePathAndName;

        public string User { get; private set; }
        public string Password { get; private set; }
        
        /// <summary>
        /// Starts as UNKNOWN and only LoginApi changes it.
        /// </summary>
        public LoginState LoginState { get; private set; }


        public static UserLogin Instance
        {
            get
            {
                if (instance is null)
                {
                    instance = new UserLogin();
                }

                return instance;
            }
        }
        

        private UserLogin()
        {
            smcFilePathAndName = Path.Combine(smcDirectoryPath, smcFileName);

            LoginState = LoginState.UNKNOWN;
            // The file is written only when it is absent, so its date stays that of the first
            // construction on this user profile.
            if (!File.Exists(smcFilePathAndName))
            {
                CreateSmcFile();
            }
            SetUserAndPassword(
                    ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, null, true),
                    ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD, null, true));
        }

        //**********************************************
        //********* PUBLIC METHODS **********
        //**********************************************

        internal void RegisterUser(string user, string password)
        {
            ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, user);
            ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD, password);
            SetUserAndPassword(user, password);
        }

        internal bool IsRegisteredUser(string user, string password)
        {
            // Null or empty input never matches, even when the stored values are empty too.
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            return user.Equals(
                       ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, null, true))
                   && password.Equals(
                       ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD,
                           null, true));
        }

        private void SetUserAndPassword(string user, string password)
        {
            User = user;
            Password = password;
        }

        internal bool LoginNessesery()
        {
            if (string.IsNullOrEmpty(
                    ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN, null, true))
              || string.IsNullOrEmpty(
                  ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD, null,
                      true)))
            {
                return true;
            }

            // Convert.ToInt32 rounds the day count: 30 days and 14 hours counts as 31 and forces a
            // login, while 30 days and 11 hours counts as 30 and does not.
            if (DaysSinceLastLogin() > 30)
            {
                return true;
            }

            return false;
        }

        private void CreateSmcFile()
        {
            try
            {
                // For four-digit years DateToInt gives eight digits, which GetDateFromScmFile
                // reads back at offset 7.
                string cryptData = "489agz5" + DateToInt(DateTime.Now).ToString() + "32A";
                Directory.CreateDirectory(smcDirectoryPath);
                File.WriteAllText(smcFilePathAndName, cryptData);
                Console.WriteLine("Datei wurde erfolgreich erstellt und gespeichert.");
            
            }
            catch (Exception e)
            {
                Console.WriteLine("Ein Fehler ist aufgetreten: " + e.Message);
            }
        }

        private int GetDateFromScmFile()
        {
            // If the file is missing or unreadable, this fallback of today plus 50 days makes
            // DaysSinceUsingProgramm return -50.
            int date = DateToInt(DateTime.Now.AddDays(50));
            try
            {
                if (File.Exists(smcFilePathAndName))
                {
                    string cryptData = File.ReadAllText(smcFilePathAndName);
                    // Takes the eight date digits that CreateSmcFile wrote after the
                    // seven-character prefix.
                    date = Convert.ToInt32(cryptData.Substring(7, 8));
                }
            }
            catch(Exception){ }
            return date;
        }
        internal bool NoLoginSinceFirstUse()
        {
            bool loginDone = false;
            try
            {
                if (File.Exists(smcFilePathAndName))
                {
                    //Info über letzten Login im 18. Horakter
                    string cryptData = File.ReadAllText(smcFilePathAndName);

                    //Mit alter Version gabs diesen Kennzeichner noch nicht, also gabs definitv noch keinen Login
                    if (cryptData.Length < 18)
                        return true;

                    // Any 18th character other than B, such as the A that ends CreateSmcFile's
                    // suffix, means no login yet. A missing file or a read error returns false.
                    return !cryptData.Substring(17, 1).Equals("B");
                }
            }
            catch (Exception) { }
            return loginDone;
        }

        private void SetLoginDoneInTaltanorFile()
        {
            try
            {
                if (File.Exists(smcFilePathAndName))
                {
                    //Info über den ersten Login einfügen in den 18. Horakter
                    string cryptData = File.ReadAllText(smcFilePathAndName);
                    if (cryptData.Length < 18)
                    {
                        cryptData += "B";
                    }
                    else
                    {
                        // Keeps the first 17 characters and puts B in place of the 18th, dropping
                        // anything after it. Shorter content just gets B appended.
                        cryptData = cryptData.Substring(0, 17) + "B";   
                    }
                    
                    File.WriteAllText(smcFilePathAndName, cryptData);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Ein Fehler ist aufgetreten: " + e.Message);
            }
        }

        internal async Task<LoginState> LoginApi(PwaApi pwaApi, string argUser, string argPassword)
        {
            // ERROR is set first, so an empty user or password returns ERROR without calling the
            // API.
            LoginState = LoginState.ERROR;
            if (!string.IsNullOrEmpty(argUser) && !string.IsNullOrEmpty(argPassword))
            {
                LoginState = await pwaApi.LoginUser(argUser, argPassword);
                if (LoginState == LoginState.SUCCESS)
                {
                    // Only a SUCCESS result stores the date and marks the hidden file.
                    UpdateLoginDate();
                }
            }
            return LoginState;
        }

        public int DaysSinceLastLogin()
        {
            // If the stored value does not parse as yyyyMMdd, IniToDate yields DateTime.MinValue.
            // The day count is then far above 30, so LoginNessesery asks for a login.
            DateTime lastLogin = IniToDate(ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_DATE_TIME));
            return Convert.ToInt32(DateTime.Now.Subtract(lastLogin).TotalDays);
        }

        internal int DaysSinceUsingProgramm()
        {
            int dateFromPC = GetDateFromScmFile();
            DateTime firstUsage = IniToDate(dateFromPC);
            return Convert.ToInt32(DateTime.Now.Subtract(firstUsage).TotalDays);
        }

        private int DateToInt(DateTime dateTime)
        {
            // For example, month 3 and day 7 add 307, which gives the yyyyMMdd digits that
            // IniToDate parses.
            return dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day;
        }

        private DateTime IniToDate(int intValue)
        {
            // A failed parse throws nothing and leaves the out value at default(DateTime), which
            // is DateTime.MinValue.
            DateTime.TryParseExact(intValue.ToString(), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None,
                out var lastUpdate);
            return lastUpdate;
        }

        //Date of last Banner, Login ...
        private void UpdateLoginDate()
        {
            DateTime now = DateTime.Now;
            // The config is saved before the file is marked, so a failing file write still leaves
            // the new date stored.
            ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_DATE_TIME, now.Date.ToLongTimeString(), DateToInt(now));
            ObsaTraConfig.Instance.SaveConfig();
            SetLoginDoneInTaltanorFile();
            
        }

    }
}
