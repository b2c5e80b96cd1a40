/*
 * One page of tasks read from JSON, with its paging data: the items, whether more follow, the
 * limit, the offset, the count and related links.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    public class PwaUploadResponsePwaTasks
    {

        [JsonProperty("items")]
        public List<PwaTask> Items { get; set; }

        [JsonProperty("hasMore")]
        public bool HasMore { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("links")]
        public List<PwaLink> Links { get; set; }

    }
}
