/*
 * Remote task read from JSON, with its schedule window, tunnel port and module settings filled
 * separately, and a readable description. Two JSON key pairs feed the same start and expiry
 * values.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    public class PwaTask
    {
        /// <summary>
        /// Backing fields for ScheduledAt and ExpireAt only; Description reads ScheduledTs and
        /// ExpireTs instead.
        /// </summary>
        private long? _ScheduledAt;
        private long? _ExpiredAt;

        [JsonProperty("task_id")]
        public int? TaskId { get; set; }

        [JsonProperty("task")]
        public string Task { get; set; }

        [JsonProperty("task_detail1")]
        public string TaskDetail1 { get; set; }

        [JsonProperty("task_detail2")]
        public string TaskDetail2 { get; set; }

        [JsonProperty("scheduled_ts")]
        public long? ScheduledTs { get; set; }

        [JsonProperty("expire_ts")]
        public long? ExpireTs { get; set; }

        [JsonProperty("created_by")]
        public string Created_by { get; set; }

        [JsonProperty("updated_by")]
        public string Updated_by { get; set; }

        /// <summary>
        /// The setter also writes ScheduledTs, so JSON with either "scheduled_ts" or "scheduled_at"
        /// fills the value that Description uses. When both are present, the one set later stays in
        /// ScheduledTs.
        /// </summary>
        [JsonProperty("scheduled_at")]
        public long? ScheduledAt
        {
            get
            {
                return _ScheduledAt;
            }
            set
            {
                _ScheduledAt = value;
                this.ScheduledTs = value;
            }
        }

        /// <summary>
        /// Works like ScheduledAt but for the expiry: setting it also writes ExpireTs.
        /// </summary>
        [JsonProperty("expired_at")]
        public long? ExpireAt
        {
            get
            {
                return _ExpiredAt;
            }
            set
            {
                _ExpiredAt = value;
                this.ExpireTs = value;
            }
        }

        /// <summary>
        /// A missing start or end falls back to the current time. Timestamps go through
        /// DBUtilities.FromUnixTimeUTC and then to local time. The text shows the start date and
        /// time but only the end time.
        /// </summary>
        public string Description
        {
            get
            {
                DateTime dayFrom = DateTime.Now;
                DateTime dayTo = DateTime.Now;
                if (ScheduledTs != null)
                {
                    dayFrom = DBUtilities.FromUnixTimeUTC((long)ScheduledTs).ToLocalTime();
                }

                if (ExpireTs != null)
                {
                    dayTo = DBUtilities.FromUnixTimeUTC((long)ExpireTs).ToLocalTime();
                }

                return $"{this.Task} Zwischen {dayFrom.ToShortDateString()} {dayFrom.ToShortTimeString()} und {dayTo.ToShortTimeString()}";
            }
        }

        /// <summary>
        /// These properties have no JsonProperty attribute, so Newtonsoft maps them by their
        /// property names.
        /// </summary>
        public int TunnelPortIntern { get; set; }
        public int TunnelPortExtern { get; set; }
        public int TunnelExpireTime { get; set; }
        public short TunnelModuleNr { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
