/*
 * Data record read by Newtonsoft JSON and the MongoDB driver, with every field kept as a string.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace Spark.Models
{
    [JsonObject]
    public class dmxetnghiem
    {
        /// <summary>
        /// _id is mapped as the MongoDB document key.
        /// </summary>
        [BsonId]
        public string _id { get; set; }
        public string macskcb { get; set; }
        public string maxetnghiem { get; set; }
        public string tenxetnghiem { get; set; }
        public string mabyt { get; set; }
        public string nhomxetnghiem { get; set; }
        /// <summary>
        /// The limits are strings, so any numeric comparison needs parsing first.
        /// </summary>
        public string gioihantren { get; set; }
        public string gioihanduoi { get; set; }
        public string chisobinhthuong { get; set; }
        public string donvi { get; set; }
    }
}
