/*
 * Holds the JSON shapes for device files. PwaFileInfo describes a file as listed by the API, plus
 * a local FullPath. PwaFileDataPut copies the name, hash, type and expiry from a PwaFileInfo into
 * an upload body. PwaUploadResponseFileInfos wraps one page of file entries with paging fields.
 */
using Newtonsoft.Json;

namespace ObsaTra.Model.PWA
{
    [Serializable]
    public class PwaFileInfo
    {
        public PwaFileInfo(FileType fileType)
        {
            // Sets Type from the enum's integer value; an object initializer can overwrite it
            // afterwards.
            Type = (int) fileType;
        }

        [JsonProperty("file_id")]
        public int? FileId { get; set; }

        [JsonProperty("file_name")]
        public string? FileName { get; set; }

        [JsonProperty("type")]
        public int? Type { get; set; }

        [JsonProperty("hash")]
        public string? Hash { get; set; }

        [JsonProperty("created")]
        public int? Created { get; set; }

        [JsonProperty("expire_ts")]
        public long? ExpireTs { get; set; }

        /// <summary>
        /// FullPath has no JsonProperty name, unlike the other fields.
        /// </summary>
        public string? FullPath { set; get; }

        /// <summary>
        /// Copies all fields, including FullPath, from another instance in place.
        /// </summary>
        public void Update(PwaFileInfo pwaFileInfo)
        {
            FileId = pwaFileInfo.FileId;
            FileName = pwaFileInfo.FileName;
            Type = pwaFileInfo.Type;
            Hash = pwaFileInfo.Hash;
            Created = pwaFileInfo.Created;
            ExpireTs = pwaFileInfo.ExpireTs;
            FullPath = pwaFileInfo.FullPath;
        }
    }

    public class PwaFileDataPut
    {
        public PwaFileDataPut(PwaFileInfo pwaFileInfo)
        {
            FileName = pwaFileInfo.FileName;
            Hash = pwaFileInfo.Hash;
            Type = pwaFileInfo.Type;
            ExpireTs = pwaFileInfo.ExpireTs;
        }

        [JsonProperty("file_name")]
        public string? FileName { get; set; }

        /// <summary>
        /// The type is sent under "file_type", while PwaFileInfo reads it from "type".
        /// </summary>
        [JsonProperty("file_type")]
        public int? Type { get; set; }

        [JsonProperty("hash")]
        public string? Hash { get; set; }

        [JsonProperty("expire_ts")]
        public long? ExpireTs { get; set; }
    }

    public class PwaUploadResponseFileInfos
    {
        [JsonProperty("items")]
        public List<PwaFileInfo>? Items { get; set; }

        [JsonProperty("hasMore")]
        public bool HasMore { get; set; }

        [JsonProperty("limit")]
        public int? Limit { get; set; }

        [JsonProperty("offset")]
        public int? Offset { get; set; }

        [JsonProperty("count")]
        public int? Count { get; set; }

        [JsonProperty("links")]
        public List<PwaLink>? Links { get; set; }
    }
}
