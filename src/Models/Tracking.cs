/*
 * Log entry recording who changed what, in which table, and from which machine.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Spark.Models
{
    public class Tracking
    {
        [BsonId]
        public ObjectId _id { get; set; }

        public string Key { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Set from local server time when the object is constructed, not when it is saved.
        /// </summary>
        public DateTime Ngay { get; set; } = DateTime.Now;

        /// <summary>
        /// Name of the machine running this code, not the client's machine.
        /// </summary>
        public string Computer { get; set; } = Environment.MachineName;

        public string NoiDung { get; set; }

        public string Table { get; set; }

        public string GhiChu { get; set; }
    }
}
