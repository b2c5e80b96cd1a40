using Newtonsoft.Json;


namespace ObsaTra.Model
{
    /// <summary>
    /// Collects report lines in insertion order and optionally mirrors each one to the log.
    /// </summary>
    public class ReportQueue
    {
        private MessageType logLevel;
        public bool MaxLineError { get; set; }
        private List<string> reportingList;
        /// <param name="argLevel">Logging Level</param>
        /// <param name="argMaxLines">Max. Lines in the Report</param>
        public ReportQueue(MessageType argLevel, int argMaxLines)
        {
            logLevel = argLevel;
            reportingList = new List<string>();
        }

        /// <summary>
        /// Constructor to inizalizies a message queue. No maximum message Text is set.
        /// </summary>
        /// <param name="argLevel">Logging Level</param>
        public ReportQueue(MessageType argLevel)
        {
            logLevel = argLevel;
            reportingList = new List<string>();
        }

        /// <summary>
        /// Constructor to inizalizies a message queue. No maximum message Text is set.
        /// </summary>
        public ReportQueue()
        {
            logLevel = MessageType.BASIC;
            reportingList = new List<string>();
        }


        internal void Add(string newEntry)
        {
            // Mirrors the entry to the log only for levels at or above MessageType.NULL; the line
            // is added to the list either way.
            if (logLevel >= MessageType.NULL)
                LogWriter.Instance.Log(logLevel, "=== ReportQueue === " + newEntry);
            reportingList.Add(newEntry);
        }


        /// <summary>
        /// Return the first entries in the order they were added, followed by a note on how many were left out.
        /// </summary>
        public string GetReportString(int maxLines)
        {
            List<string> reportingListCut = reportingList.Take(maxLines).ToList();

            int cutNumber = reportingList.Count - reportingListCut.Count;

            if (cutNumber > 0)
            {
                reportingListCut.Add(Ausgabetexte.AndMoreEntrys.Replace("{0}", cutNumber.ToString()));
            }

            return string.Join(Environment.NewLine, reportingListCut);
        }

    }
}
