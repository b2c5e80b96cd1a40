/*
 * Collects program messages, shows them to the user and writes them to a daily log file. A
 * TaltanorMessage holds a type, location, text, optional field and module number, and a
 * TaltanorMessageContainer gathers them for tooltips, filtered text and error checks. The
 * LogWriter singleton must be started with a directory before it writes. After that, each Log call
 * filters by LogLevel and appends a pipe-separated line; it also keeps recent entries in a bounded
 * collector that a call with a SmartProduct moves into that product's container. User
 * notifications and an optional snapshot of entries at or above a chosen level are kept in memory
 * for callers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;

using ObsaTra.Model;

namespace ObsaTra
{
    /// <summary>Repräsentiert eine TALTANOR-interne Message</summary>

    public class TaltanorMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Carries one message text and its type; both stay writable after construction.
        /// </summary>
        public TaltanorMessageEventArgs(string message, MessageType messageType)
        {
            Message = message;
            MessageType = messageType;
        }

        public string Message { get; set; }
        public MessageType MessageType { get; set; }
    }

    #region TALTANORMessageContainer
    /// <summary>
    /// Container für mehrere Sscmessages
    /// </summary>
    public class TaltanorMessageContainer
    {
        public string Info { get; set; }

        /// <summary>
        /// The setter is private and the list is created once in the constructor, so every caller
        /// works on the same list, and Clear empties it in place.
        /// </summary>
        public List<TaltanorMessage> Messages { get; private set; }

        public TaltanorMessageContainer(string info)
        {
            Info = info;
            Messages = new List<TaltanorMessage>();
        }

        internal void Clear()
        {
            Messages.Clear();
        }

        /// <summary>
        /// Erstellung eines Strings aus den einzelnen Messages des Containers
        /// Jede Message wird in einer eigenen Zeile angehängt
        /// </summary>
        /// <returns>string aller Messages des Containers (für Tooltips)</returns>
        public override string ToString()
        {
            string messageString = "";
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                messageString = Util.AppendNewLine(messageString, Util.EnumTranslate(taltanorMessage.MessageType) + " " + taltanorMessage.MessageLocation + " "+taltanorMessage.MessageText);
            }
            return messageString; ;
        }

        /// <summary>
        /// Adds the messages of another container to this one; a null container adds nothing. With
        /// noDuplicate, a message is skipped when one with the same type, text and module number is
        /// already present; location and field are not compared. Because Messages grows during the
        /// loop, repeats inside the other container are dropped as well.
        /// </summary>
        internal void Add(TaltanorMessageContainer otherTaltanorMessageContainer, bool noDuplicate = true)
        {
            if (otherTaltanorMessageContainer != null)
            {
                foreach (TaltanorMessage taltanorMessage in otherTaltanorMessageContainer.Messages)
                {
                    if (!noDuplicate || !Messages.Any(m=> m.MessageType == taltanorMessage.MessageType && m.MessageText == taltanorMessage.MessageText && m.ModuleNr == taltanorMessage.ModuleNr))
                    {
                        // The same TaltanorMessage instances are shared with the other container, not
                        // copied, so changes made through either container affect both.
                        Messages.Add(taltanorMessage);
                    }

                }
            }
        }

        /// <summary>
        /// Null messages are ignored here, unlike in the overloads that build a new message.
        /// </summary>
        internal void Add(TaltanorMessage taltanorMessage)
        {
            if (taltanorMessage != null)
            {
                Messages.Add(taltanorMessage);
            }
        }

        internal void Add(MessageType messageType, string message)
        {
            // The message gets an empty location and field and carries no timestamp.
            Messages.Add(new TaltanorMessage(messageType, "", message, ""));
        }

        internal void Add(MessageType messageType, string location, string message, string messageField = "")
        {
            Messages.Add(new TaltanorMessage(messageType, location, message, messageField));
        }

        /// <summary>
        /// Joins serious errors, errors and warnings, with at most maxMessages + 1 lines, as traced
        /// in GetMessageString; by default the type is not printed.
        /// </summary>
        public string GetMessageErrorWarning(bool printMessageType = false, int maxMessages = 5)
        {
            MessageType[] messageType = { MessageType.ERROR_SERIOUS, MessageType.ERROR, MessageType.WARNING };
            return GetMessageString(messageType, printMessageType, maxMessages);
        }
        public string GetMessageInfo()
        {
            MessageType[] messageType = { MessageType.INFO };
            return GetMessageString(messageType, false, 5);
        }

        /// <summary>
        /// Joins the matching messages in list order, one per line, as location followed by text,
        /// with the translated type in front when printMessageType is set.
        /// </summary>
        public string GetMessageString(MessageType[] messageTypes, bool printMessageType, int maxMessages)
        {
            string messageString = "";
            int messageCount = 0;
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (messageTypes.Contains(taltanorMessage.MessageType))
                {
                    // The limit is checked before counting, so maxMessages + 1 messages are
                    // printed. With 5, matches one to six are written, and a seventh match adds
                    // ... and stops the loop; with exactly six matches no ... appears.
                    if (messageCount > maxMessages)
                    {
                        messageString = Util.AppendNewLine(messageString, "...");
                        break;
                    }

                    messageCount++;
                    
                    if(printMessageType)
                    {
                        messageString = Util.AppendNewLine(messageString, Util.EnumTranslate(taltanorMessage.MessageType) + " " + taltanorMessage.MessageLocation + " " + taltanorMessage.MessageText);
                    }
                    else
                    {
                        messageString = Util.AppendNewLine(messageString, taltanorMessage.MessageLocation + " " + taltanorMessage.MessageText);
                    }                                                        
                }
            }
            return messageString;
        }

        /// <summary>
        /// Returns a new list, but the messages in it are the same instances as in the container.
        /// </summary>
        public List<TaltanorMessage> GetMessage(MessageType[] messageTypes)
        {
            List<TaltanorMessage> taltanorMessages = new List<TaltanorMessage>();
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (messageTypes.Contains(taltanorMessage.MessageType))
                {
                    taltanorMessages.Add(taltanorMessage);
                }
            }
            return taltanorMessages;
        }

        /// <summary>
        /// Ignores the type and writes every message as location and text, with no limit.
        /// </summary>
        public string GetMessageStringAllType()
        {
            string messageString = "";
            foreach (TaltanorMessage taltanorMessage in Messages)
            {                
                messageString = Util.AppendNewLine(messageString, taltanorMessage.MessageLocation + " " + taltanorMessage.MessageText);               
            }
            return messageString;
        }

        /// <summary>
        /// Stops at the first match; an empty container gives false here and in the other Has
        /// checks.
        /// </summary>
        public bool HasErrorOrWarning()
        {
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (taltanorMessage.MessageType == MessageType.ERROR ||
                    taltanorMessage.MessageType == MessageType.ERROR_SERIOUS ||
                    taltanorMessage.MessageType == MessageType.WARNING)
                {
                    return true;

                }
            }
            return false;
        }

        public bool HasError()
        {
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (taltanorMessage.MessageType == MessageType.ERROR ||
                    taltanorMessage.MessageType == MessageType.ERROR_SERIOUS)
                {
                    return true;

                }
            }
            return false;
        }

        public bool HasErrorSerious()
        {
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (taltanorMessage.MessageType == MessageType.ERROR_SERIOUS)
                {
                    return true;

                }
            }
            return false;
        }

        public bool HasWarning()
        {
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (taltanorMessage.MessageType == MessageType.WARNING)
                {
                    return true;

                }
            }
            return false;
        }

        public bool HasInfo()
        {
            foreach (TaltanorMessage taltanorMessage in Messages)
            {
                if (taltanorMessage.MessageType == MessageType.INFO)
                {
                    return true;

                }
            }
            return false;
        }

        internal void RemoveMessage(string removeMessage)
        {
            // Iterating over a copy lets Remove change the list during the loop; every message
            // whose text equals removeMessage exactly is removed, not only the first.
            foreach (TaltanorMessage taltanorMessage in Messages.ToArray())
            {
                if(taltanorMessage.MessageText.Equals(removeMessage))
                {
                    Messages.Remove(taltanorMessage);
                }
            }
        }
    }
    #endregion

    #region TALTANORMessage
    /// <summary>
    /// Repräsentiert eine einzelne Message
    /// </summary>
    public class TaltanorMessage
    {
        /// <summary>
        /// Set only in the constructors: the parameterless one stores the current time, the two
        /// that take a type store DateTime.MinValue, and the copy constructor takes the source's
        /// value.
        /// </summary>
        readonly DateTime myDateTime;

        // Eigenschaften

        // Typ der Message
        public MessageType MessageType { get; set; }

        // Ort des Auftretens der Message. Üblicherweise wird eine XPath-ähnliche Notation verwendet.
        public string MessageLocation { get; set; }

        // Text der Message. Das Format ist noch nicht definiert.
        public string MessageText { get; set; }

        // Zeitpunkt des Auftretens
        public string MessageTime { get; private set; }

        // Optional Feld der Message einsatz bei Modul-Validation
        public string MessageField { get; private set; }

        // Optional Modulnr zu dem Meldung, wenn gesetzt
        public Int16? ModuleNr { get; private set; }

        /// <summary>
        /// Only this constructor stamps MessageTime with the creation time; MessageField and
        /// ModuleNr stay null.
        /// </summary>
        public TaltanorMessage()
        {
            myDateTime = DateTime.Now;
            MessageType = MessageType.UNKNOWN;
            MessageTime = myDateTime.ToShortDateString() + " " + myDateTime.ToShortTimeString();
            MessageLocation = "";
            MessageText = "";
        }

        /// <summary>
        /// MessageTime stays empty and MessageField null; LogWriter uses this form for user
        /// notifications and the message collector.
        /// </summary>
        public TaltanorMessage(MessageType messageType, string errorMessage)
        {
            MessageTime = "";
            myDateTime = DateTime.MinValue;
            MessageType = messageType;
            MessageLocation = "";
            MessageText = errorMessage;
        }
        /// <summary>
        /// Konstruktor für eindeutig lokalisierte Message
        /// </summary>
        /// <param name="location">Ort des Auftretens.</param>
        /// <param name="messageType">Typ der Message</param>
        /// <param name="errorMessage">Message-Text.</param>
        public TaltanorMessage(MessageType messageType, string location, string errorMessage, string messageField = "")
        {
            MessageTime = "";
            myDateTime = DateTime.MinValue;
            MessageType = messageType;
            MessageLocation = location;
            MessageText = errorMessage;
            MessageField = messageField;
        }

        /// <summary>
        /// Only the type and the timestamp carry over from the given message; location and text end
        /// up empty, and field and module number stay null.
        /// </summary>
        public TaltanorMessage(TaltanorMessage lastTaltanorMessage)
        {
            MessageTime = lastTaltanorMessage.MessageTime;
            myDateTime = lastTaltanorMessage.myDateTime;
            MessageLocation = lastTaltanorMessage.MessageLocation;
            MessageType = lastTaltanorMessage.MessageType;
            MessageLocation = "";
            MessageText = "";

        }

        internal void AssignModule(Int16 moduleNr, string moduleLocation)
        {
            //wenn ModuleNr gesetzt ist, wurde es bereit von einem anderem (kindlichen) Aufrufer gesetzt
            if (ModuleNr != null)
            {
                return;
            }

            ModuleNr = moduleNr;

            // The module location is put in front of the existing one, and Trim drops the space
            // when either side is empty: M3 with /Keys/Key[2] gives M3 /Keys/Key[2], and M3 with
            // an empty location gives just M3.
            MessageLocation = (moduleLocation + " " + MessageLocation).Trim();
        }

        // Wandelt eine TaltanorMessage in einen String um, der für die Log-Datei verwendet wird.
        public static string CreateLogString(TaltanorMessage taltanorMessage)
        {
           
            // Four fields separated by |: numeric type, MessageTime, location and text. This is
            // the layout CreateFromLogString reads back.
            StringBuilder sb = new StringBuilder();

            sb.Append((int)taltanorMessage.MessageType)
              .Append("|")
              .Append(taltanorMessage.MessageTime)
              .Append("|")
              .Append(taltanorMessage.MessageLocation)
              .Append("|")
              .Append(taltanorMessage.MessageText);
            

            return sb.ToString();
        }

        public static string CreateLogString(MessageType messageType,DateTime messageTime, string messageText)
        {
            // Writes an empty location field.
            return TaltanorMessage.CreateLogString(messageType, messageTime, "", messageText);
        }

        public static string CreateLogString(MessageType messageType, DateTime messageTime, string messageLocation, string messageText)
        {
            StringBuilder sb = new StringBuilder();

            // Five fields: numeric type, current process id, time as short date, long time and
            // milliseconds, then location and text. Milliseconds are not padded, so 7 ms appears
            // as 7, and the date and time formats follow the current culture.
            sb.Append((int)messageType)
              .Append("|")
              .Append(Process.GetCurrentProcess().Id.ToString())
              .Append("|")
              .Append(messageTime.ToShortDateString()+" "+messageTime.ToLongTimeString()).Append(" "+messageTime.Millisecond.ToString())
              .Append("|")
              .Append(messageLocation).Append("|")
              .Append(messageText);

            return sb.ToString();
        }

        public bool HasError()
        {
            return MessageType == MessageType.ERROR || MessageType == MessageType.ERROR_SERIOUS;
        }

        public override string ToString()
        {
            return TaltanorMessage.CreateLogString(this);
        }

        internal void CreateFromLogString(string logMessage)
        {
            // Only exactly four fields with a numeric first field are split up, matching the
            // single-message CreateLogString. Five-field lines from the other overload, or text
            // containing an extra |, are stored whole as MessageText, and the other properties
            // keep their values.
            string[] logText = logMessage.Split('|');
            int asInt;
            if (logText.Length == 4 && Int32.TryParse(logText[0], out asInt))
            {
                MessageType = (MessageType)asInt;
                MessageTime = logText[1];
                MessageLocation = logText[2];
                MessageText = logText[3];
            }
            else
            {
                MessageText = logMessage;
            }
        }
    }
    #endregion

    #region LogWriter
    public class LogWriter
    {
        /// <summary>
        /// Created lazily by Instance; all state below lives in that single object.
        /// </summary>
        private static LogWriter instance;
        private string logFilePathAndName;
        private string logFileName;
        /// <summary>
        /// The date the current file name was built for; while it is still the default value, the
        /// first date check runs Init.
        /// </summary>
        private DateTime today;
        /// <summary>
        /// Null until NewMessageSnap is called; while it is null, no snapshot entries are kept.
        /// </summary>
        private List<TaltanorErrorAndSolution> taltanorMessagesSnap;
        private bool isStarted;
        private string logFileDirectory;

        /// <summary>
        /// Entries whose type compares greater than or equal to this level go into the snapshot.
        /// </summary>
        private MessageType snapLevel = MessageType.ERROR_SERIOUS;

        /// <summary>
        /// Once the collector holds 1000 entries, the oldest is dropped before a new one is added,
        /// so the collector never grows past this size.
        /// </summary>
        private const int MessageCollectorMax = 1000;
        private readonly Object messageCollectorLock = new object();
        private readonly List<TaltanorMessage> messageCollector = new List<TaltanorMessage>();

        /// <summary>
        /// Gibt den Loglevel an.
        /// </summary>
        public MessageType LogLevel { get; private set; }

        /// <summary>
        /// Alle Messages, welche dem Nutzer berichtet werden sollen. Wird hauptsächlich von den Schnittstellern genutzt.
        /// </summary>
        public List<TaltanorMessage> UserNotifications { get; private set; }

        /// <summary>
        /// Kennung, die am Anfang des Logdateinamen verwendet wird. Wichtig: Muss vor dem Start gesetzt werden!
        /// </summary>
        public string FileNamePrefix { get; private set; }

        /// <summary>
        /// Singleton-Implementierung
        /// </summary>
        private LogWriter()
        {
        }

        /// <summary>
        /// Zugriff auf Singleton-instance
        /// </summary>
        public static LogWriter Instance
        {
            get
            {
                // Falls es noch keine Instanz gab, lege eine neue an.
                if (instance == null)
                {
                    // Creation also sets the file-name prefix and the notification list, which are
                    // not assigned anywhere else.
                    instance = new LogWriter();
                    instance.FileNamePrefix = "obsatra_log_";
                    instance.UserNotifications = new List<TaltanorMessage>();
                }

                // ansonsten gib die existierende zurück.
                return instance;
            }
        }

        internal void NewMessageSnap(MessageType logLevel)
        {
            // Starts a new, empty snapshot and discards any earlier one; only entries logged
            // afterwards with a type at or above logLevel are added.
            taltanorMessagesSnap = new List<TaltanorErrorAndSolution>();
            this.snapLevel = logLevel;
        }

        public List<TaltanorErrorAndSolution> GetMessageSnap()
        {
            // Throws before Start; after Start it returns null when NewMessageSnap was never
            // called.
            if (!isStarted)
            {
                throw new Exception("Log is not started!");
            }

            return taltanorMessagesSnap;
        }

        private void AddErrorToSnap(TaltanorErrorAndSolution taltanorErrorAndSolution)
        {
            if (taltanorMessagesSnap != null)
            {
                if (taltanorErrorAndSolution.TaltanorMessage.MessageType >= snapLevel)
                {
                    taltanorMessagesSnap.Add(taltanorErrorAndSolution);
                }
            }
        }

        private void AddErrorToSnap(MessageType messageType, String message)
        {
            if (taltanorMessagesSnap != null)
            {
                if (messageType >= snapLevel)
                {
 
                    // Plain log entries have no SQL context, so both SQL fields are set to
                    // unknown.
                    taltanorMessagesSnap.Add(new TaltanorErrorAndSolution(messageType, message, "unknown", "unknown"));
                }
            }
        }


        /// <summary>
        /// Schreibt Messages für den Nutzer. Markiert diese als Nutzermessages, um sie später an der Oberfläche anzeigen zu können
        /// </summary>
        internal TaltanorMessage LogUserNotification(MessageType messageType, string message)
        {
            // The text is written under the usual level filter and also kept as a user
            // notification without a timestamp; the list only grows here. The returned message can
            // be extended later with AppendToUserNotification.
            Log(messageType, message);

            TaltanorMessage userNotification = new TaltanorMessage(messageType, message);
            UserNotifications.Add(userNotification);
            return userNotification;
        }

        internal void AppendToUserNotification(TaltanorMessage taltanorMessage, MessageType messageType, string message)
        {
            Log(messageType, message);
            // The text goes on a new line of the existing notification, which keeps its place in
            // UserNotifications.
            taltanorMessage.MessageText += Environment.NewLine + message;
        }

        /// <summary>
        /// Setzt den Loglevel. Nachrichten mit geringerem Level werden nicht mehr geloggt!
        /// </summary>
        internal void SetLogLevel(MessageType level)
        {
            LogLevel = level;
            // This goes through LogMessage directly, so the line bypasses the level filter and is
            // written even when INFO is below the new level.
            LogMessage(MessageType.INFO, "Loglevel is " + level.ToString());
        }

        private void Init()
        {

            // Recomputed whenever the date changes, so every day gets its own file, for example
            // obsatra_log_2024-01-31.txt.
            today = DateTime.Now.Date;
            //Umstellung der Logdateien auf yyyy-mm-dd
            logFileName = FileNamePrefix + today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ".txt";
            
            // Without a directory the bare file name is used, which resolves against the process's
            // current working directory.
            logFilePathAndName = string.IsNullOrEmpty(logFileDirectory) ? logFileName : Path.Combine(logFileDirectory, logFileName);
            // Init also runs on a date change, so a level set by SetLogLevel falls back to BASIC
            // at the first entry of a new day.
            LogLevel = MessageType.BASIC;
        }

        /// <summary>
        /// Startet den Log. Erzeugt eine neue Logdatei. Muss als erstes benutzt werden!
        /// </summary>
        public void Start(string argDirictory)
        {
            // The order matters: the directory must be set before Init builds the path, and
            // isStarted must be true before SetLogLevel writes its first line.
            this.logFileDirectory = argDirictory;
            Init();
            isStarted = true;
            SetLogLevel(MessageType.BASIC);
        }
		
        public string  GetLogFilePathAndName()
        {
            if (!isStarted)
            {
                throw new Exception("Log is not started!");
            }
            return logFilePathAndName;
        }

        public string GetLogFileName()
        {
            if (!isStarted)
            {
                throw new Exception("Log is not started!");
            }

            return logFileName;
        }


        /// <summary>
        /// Schreibe einen Log-Eintrag mit Artikel-Bezug
        /// </summary>
        internal void Log(MessageType logMessageType, string logMessage, SmartProduct smartProduct)
        {
            // A missing product is marked by appending NULL to the text, except for DBLOG entries.
            if (smartProduct == null)
            {
                if (logMessageType == MessageType.DBLOG)
                {
                    Log(logMessageType, logMessage);
                }
                else
                {
                    Log(logMessageType, logMessage + " NULL");
                }
            }
            else
            {
                Log(logMessageType, logMessage);                
            }

            //Übertragung der gesammelten Meldungen an das TaltanorMessageContainer auf der SmartProduct-Ebene
            AddMessageCollector(smartProduct);

        }

        /// <summary>
        /// Moves everything collected so far, not just the entry just logged, into the product's
        /// container, and creates that container on first use; only type and text are copied into
        /// new messages. With a null product the collector is left untouched, so entries pile up
        /// until the next call with a product or TakeMessageCollector.
        /// </summary>
        private void AddMessageCollector(SmartProduct smartProduct)
        {
            if (smartProduct == null)
            {
                return;
            }

            List<TaltanorMessage> taltanorMessages = this.TakeMessageCollector();
            if (taltanorMessages.Count > 0)
            {
                if (smartProduct.TaltanorMessageContainer == null)
                {
                    smartProduct.TaltanorMessageContainer = new TaltanorMessageContainer("");
                }

                foreach (TaltanorMessage taltanorMessage in taltanorMessages)
                {
                    smartProduct.TaltanorMessageContainer.Add(taltanorMessage.MessageType, taltanorMessage.MessageText);
                }
            }
        }

        public List<TaltanorMessage> TakeMessageCollector()
        {
            lock (messageCollectorLock)
            {
                // Copy and clear happen under the same lock, so no concurrently added entry can
                // show up both in this result and in the next one.
                List<TaltanorMessage> takeMessages = new List<TaltanorMessage>(this.messageCollector);
                messageCollector.Clear();
                return takeMessages;
            }
        }

        private void AddToMessageCollector(MessageType logMessageType, string logMessage)
        {
            lock (messageCollectorLock)
            {
                if (messageCollector.Count >= MessageCollectorMax)
                {
                    messageCollector.RemoveAt(0);
                }
                messageCollector.Add(new TaltanorMessage(logMessageType, logMessage));
            }
        }

        /// <summary>
        /// Fügt einen Eintrag dem Log hinzu. 
        /// </summary>
        internal void Log(MessageType logMessageType, string logMessage)
        {
            // Writing and collecting are independent: an entry below LogLevel is not written but
            // is still collected when its type is at least DETAILS.
            if (logMessageType >= LogLevel)
            {
                LogMessage(logMessageType, logMessage);
            }

            if (logMessageType >= MessageType.DETAILS)
            {
                AddToMessageCollector(logMessageType, logMessage);
            }
        }

        /// <summary>
        /// Fügt einen Eintrag dem Log hinzu. 
        /// </summary>
        private void LogMessage(MessageType logMessageType, string logMessage)
        {
            if (isStarted == false)
            {
                // Before Start, types above BASIC are raised as an exception that carries the
                // message text.
                if (logMessageType > MessageType.BASIC)
                {
                    throw new Exception(logMessageType.ToString() + " " + logMessage);
                }
                else
                {
                    //Mit Falsch-Konfigurationen kann es regelmäßig zu den gleichen Fehlermeldungen kommen
                    return;
                }

            }

            if (today != DateTime.Now.Date)
            {
                Init();
            }

            try
            {
                // Uses the three-argument overload, so the location field is empty, giving a line
                // of the form type|pid|time ms||text.
                string logString = TaltanorMessage.CreateLogString(logMessageType, DateTime.Now, logMessage);
                File.AppendAllText(logFilePathAndName, logString + "\r\n");
                // The snapshot entry is added only after the write succeeded; a failed write skips
                // it too.
                AddErrorToSnap(logMessageType, logMessage);
            }
            catch
            {
                // Es ist schlecht, wenn ein Fehler beim Loggen zu einem Fehler führt.
                // Daher: Wenn das Logging nicht funktioniert, melde es nicht.
            }
        }

        /// <summary>
        /// Fügt einen Eintrag dem Log hinzu. 
        /// </summary>
        internal void LogErrorAndSolution(MessageType logMessageType, string logMessage, string sqlString = "", string sqlConnection = "")
        {
            // Unlike LogMessage, this method does not check isStarted. Before Start, today is
            // still the default value, so Init runs without a directory and the entry goes to a
            // file in the working directory named only by prefix and date.
            if (today != DateTime.Now.Date)
            {
                Init();
            }

            try
            {
                if (logMessageType >= LogLevel)
                {
                    string logString = TaltanorMessage.CreateLogString(logMessageType, DateTime.Now, logMessage);

                    //OBSATRA-195
                    File.AppendAllText(logFilePathAndName, logString + "\r\n");
                    // The snapshot keeps the SQL text and connection given by the caller; unlike
                    // Log, this entry is not added to the message collector.
                    TaltanorErrorAndSolution taltanorErrorAndSolution = new TaltanorErrorAndSolution(logMessageType, logMessage, sqlString, sqlConnection);
                    AddErrorToSnap(taltanorErrorAndSolution);
                }

            }
            catch
            {
                // Es ist schlecht, wenn ein Fehler beim Loggen zu einem Fehler führt.
                // Daher: Wenn das Logging nicht funktioniert, melde es nicht.
            }
        }


    }


    /// <summary>
    /// Pairs a log message with the SQL statement and connection it concerns; Isfixed starts as
    /// false.
    /// </summary>
    public class TaltanorErrorAndSolution
    {
        public TaltanorMessage TaltanorMessage { get; set; }

        public string SqlString { get; set; }

        public string SqlConnection { get; set; }

        public bool Isfixed { get; set; }

        public TaltanorErrorAndSolution(MessageType messageType, string message, string sqlString, string sqlConnection)
        {
            // The wrapped message has an empty location and field and no timestamp.
            TaltanorMessage taltanorMessage = new TaltanorMessage(messageType, "", message, "");
            this.TaltanorMessage = taltanorMessage;
            this.SqlString = sqlString;
            this.SqlConnection = sqlConnection;
            this.Isfixed = false;

        }
    }
    #endregion

    #region TaltanorUploadReport

    /// <summary>
    /// Klasse zur Speicherung von Fehlermeldungen, die nach Rückmeldung an die Zentrale hochgeladen werden sollen.
    /// </summary>
    [Serializable]
    public class TaltanorUploadReport
    {
        public string User { get; set; }
        public int ErrorCount { get; set; }
        public string[] Errors { get; set; }

        /// <summary>
        /// The parameterless constructor allows serialization; nothing here derives ErrorCount from
        /// Errors, so both are set independently.
        /// </summary>
        public TaltanorUploadReport()
        {
        }
    }

    #endregion
}
