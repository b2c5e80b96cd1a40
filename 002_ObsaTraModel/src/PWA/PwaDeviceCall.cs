/*
 * Holds one page of an operator list from the API, with paging fields and links.
 */
namespace ObsaTra.Model.PWA
{
    [Serializable]
    internal class PwaDeviceCall
    {
        public List<PwaOperator> Items { get; set; }
        public bool HasMore { get; set; }
        public int? Limit { get; set; }
        public int? Offset { get; set; }
        public int? Count { get; set; }
        public List<PwaLink> Links { get; set; }
    }
}
