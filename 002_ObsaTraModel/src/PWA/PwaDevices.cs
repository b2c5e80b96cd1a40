/*
 * Holds one page of a device list from the API, with paging fields and links.
 */
namespace ObsaTra.Model.PWA
{
    [Serializable]
    internal class PwaDevices
    {
        public List<PwaDevice>? Items { get; set; }

        public bool HasMore { get; set; }

        public int? Limit { get; set; }

        public int? Offset { get; set; }

        public int? Count { get; set; }

        public List<PwaLink>? Links { get; set; }
    }
}
