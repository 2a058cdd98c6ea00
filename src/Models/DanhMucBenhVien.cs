using System.Collections.Generic;

namespace Spark.Models
{
    /// <summary>
    /// A hospital of the Mongo catalogue collection DanhMucBenhVien. No code reads its fields, so the
    /// document is kept whole: MongoDB.Bson fills ExtraElements by its naming convention.
    /// </summary>
    public class DanhMucBenhVien
    {
        public IDictionary<string, object> ExtraElements { get; set; }
    }
}
