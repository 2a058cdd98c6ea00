using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using MedilinkHL7.SDK;

namespace Spark.Controllers
{
    /// <summary>
    /// Builds the answers of the HIS lookups (api/EHR/...ByIDDotKhamChuaBenhAsync) as an Output.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// A known application gets 200 with the data (Success when there is any); an application
        /// answered with API_INVALID gets 400 and no data.
        /// </summary>
        public static HttpResponseMessage ValidOutput<T>(T data, string apiName, string appCode, string description)
        {
            if (appCode == EHRController.API_INVALID)
            {
                return Answer(HttpStatusCode.BadRequest, new Output { Success = false, Message = apiName + ": " + description });
            }
            return Answer(HttpStatusCode.OK, new Output { Success = data != null, Data = data, Message = apiName + ": " + description });
        }

        /// <summary>
        /// The visit's lab and surgery results, answered as ValidOutput answers them.
        /// </summary>
        public static HttpResponseMessage ValidOutputByInNgoaiTru<T>(T data, string apiName, string appCode, string description)
        {
            return ValidOutput(data, apiName, appCode, description);
        }

        private static HttpResponseMessage Answer(HttpStatusCode status, Output output)
        {
            return new HttpResponseMessage(status) { Content = new ObjectContent<Output>(output, new JsonMediaTypeFormatter()) };
        }
    }
}
