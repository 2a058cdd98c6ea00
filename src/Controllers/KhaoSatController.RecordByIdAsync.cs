/*
 * Exposes a POST action that gets a response from GetHSSK_CN with the same four arguments,
 * deserializes its JSON body as a PHR_HSSK_CN, and returns it with 200 OK, or 400 when the inner
 * call fails or yields no record.
 */
using EHR.DataService;
using Hl7.Fhir.Serialization;
using Inventec.Token.Core;
using Newtonsoft.Json;
using Spark.MetaStore;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
namespace Spark.Controllers
{
	public partial class KhaoSatController : ApiController
	{
		[HttpPost]
		public async Task<HttpResponseMessage> GetHSSK_CN_byHSSK_IDAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string HSSKCN_ID)
		{
			HttpResponseMessage httpResponseMessage = GetHSSK_CN(token, ApplicationCode, MaTinhThanhSoYTe, HSSKCN_ID);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				// Waits synchronously for the inner response's body before deserializing it.
				string json = httpResponseMessage.Content.ReadAsStringAsync().Result;
				PHR_HSSK_CN record = JsonConvert.DeserializeObject<PHR_HSSK_CN>(json);
				if (record != null)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, record));
				}
				// The record is null here, for example when the body is the JSON literal null.
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, record));
			}
			// Any non-success status from GetHSSK_CN becomes 400 with an empty string body.
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, string.Empty));
		}
	}
}
