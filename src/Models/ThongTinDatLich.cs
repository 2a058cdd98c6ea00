using Hl7.Fhir.Model;
using Newtonsoft.Json;
using System.Web;

namespace Spark.Models
{
    /// <summary>
    /// Bundles four FHIR resources for one booking. Any of them stays null when missing from the
    /// JSON.
    /// </summary>
    [JsonObject]
    public class ThongTinDatLich
    {
        public Patient patient { get; set; }

        public Location location { get; set; }

        public Appointment appointment { get; set; }

        public Coverage coverage { get; set; }
    }
}
