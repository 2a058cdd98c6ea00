// Stand-in for the document model of the maker's HL7 server MedilinkHL7Server (not served by any
// registry): Received, a result of an imaging study as that server keeps it in the Mongo collection
// "Received", with the fields the PACS image lists read.
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace MedilinkHL7Server
{
    [BsonIgnoreExtraElements]
    public class Received
    {
        [BsonId]
        public ObjectId _id { get; set; }

        /// <summary>The master patient id.</summary>
        public string MaMS { get; set; }
        public string PatientID { get; set; }
        public string SoCMND { get; set; }
        public string SoTheKCB { get; set; }
        public string SoTheBHYT { get; set; }
        public string SoDiDong { get; set; }
        /// <summary>The WADO link of the images.</summary>
        public string Wadolink { get; set; }
        public string PatientAddr { get; set; }
        public string PatientName { get; set; }
        public string PatientSex { get; set; }
        /// <summary>The birth date, written dd/MM/yyyy.</summary>
        public string NgaySinh { get; set; }
        public DateTime? NgayTraKetQua { get; set; }
    }
}
