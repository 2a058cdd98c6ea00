/*
 * Bundles the Patient, Location, Appointment and Coverage FHIR resources that make up one booking.
 * Json.NET reads and writes each property through FhirResourceConverter, and uses the lowercase
 * property names as the JSON keys.
 */
using Hl7.Fhir.Model;
using Newtonsoft.Json;
using System.Web;

namespace Spark.Models
{
    [JsonObject]
    public class ThongTinDatLich
    {
        [JsonConverter(typeof(FhirResourceConverter))]
        public Patient patient { get; set; }

        [JsonConverter(typeof(FhirResourceConverter))]
        public Location location { get; set; }

        [JsonConverter(typeof(FhirResourceConverter))]
        public Appointment appointment { get; set; }

        [JsonConverter(typeof(FhirResourceConverter))]
        public Coverage coverage { get; set; }
    }
}
