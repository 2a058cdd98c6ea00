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
		/// <summary>
		/// Async wrapper over the synchronous GetHoSo831ByHSSKCN_ID in the same partial class. It
		/// re-reads that response and re-wraps it, so the status reaching the client is always OK
		/// or BadRequest, never the inner call's own error code.
		/// </summary>
		[HttpPost]
		public async Task<HttpResponseMessage> GetHoSo831ByHSSKCN_IDAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string HSSKCN_ID)
		{
			HttpResponseMessage httpResponseMessage = GetHoSo831ByHSSKCN_ID(token, ApplicationCode, MaTinhThanhSoYTe, HSSKCN_ID);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				// .Result blocks on the content read; all work here runs synchronously and the
				// awaits only wrap already-finished tasks.
				string myContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
				List<HSSKProvider.HoSo831> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HSSKProvider.HoSo831>>(myContent);
				// An empty JSON array deserializes to an empty, non-null list, so zero records
				// still answers OK. Only a null body such as "null" or empty text falls to
				// BadRequest.
				if (list != null)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
				}
				// A success status whose body holds no list is reported the same as a failed inner
				// call.
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
			}
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
		}

		/// <summary>
		/// Same flow as the ID lookup, keyed by registration code: OK with the list, even when
		/// empty, otherwise BadRequest.
		/// </summary>
		[HttpPost]
		public async Task<HttpResponseMessage> GetHoSo831ByMaDangKy_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKy)
		{
			HttpResponseMessage httpResponseMessage = GetHoSo831ByMaDangKy_KS(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKy);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				string myContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
				List<HSSKProvider.HoSo831> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HSSKProvider.HoSo831>>(myContent);
				if (list != null)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
				}
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
			}
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
		}

		/// <summary>
		/// Account lists follow the same rule: an empty list is still OK.
		/// </summary>
		[HttpPost]
		public async Task<HttpResponseMessage> LoadDMUserByMaCSKCBAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaCSKCB)
		{
			HttpResponseMessage httpResponseMessage = LoadDMUserByMaCSKCB(token, ApplicationCode, MaTinhThanhSoYTe, MaCSKCB);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				string myContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
				List<PHRAcount> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PHRAcount>>(myContent);
				if (list != null)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
				}
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
			}
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
		}

		[HttpPost]
		public async Task<HttpResponseMessage> LoadDMUserByUserNameAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string UserName)
		{
			HttpResponseMessage httpResponseMessage = LoadDMUserByUserName(token, ApplicationCode, MaTinhThanhSoYTe, UserName);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				string myContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
				List<PHRAcount> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PHRAcount>>(myContent);
				if (list != null)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
				}
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
			}
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
		}

		/// <summary>
		/// Unlike the lookups above, a search that finds nothing is BadRequest, and the body
		/// carries the empty or null list.
		/// </summary>
		[HttpPost]
		public async Task<HttpResponseMessage> SearchHSSK_CNAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, HSSK_CNSearch data)
		{
			HttpResponseMessage httpResponseMessage = SearchHSSK_CN(token, ApplicationCode, MaTinhThanhSoYTe, data);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				string myContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
				List<PHR_HSSK_CN> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PHR_HSSK_CN>>(myContent);
				// Count > 0 is what separates "no matches" from success for searches only.
				if (list != null && list.Count > 0)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
				}
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, list));
			}
			// A failed inner call returns an empty string rather than DBNull, so clients see a
			// different body from the two-level lookups.
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, string.Empty));
		}

		[HttpPost]
		public async Task<HttpResponseMessage> GetHSSK_CN_byHSSK_IDAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string HSSKCN_ID)
		{
			HttpResponseMessage httpResponseMessage = GetHSSK_CN_byHSSK_ID(token, ApplicationCode, MaTinhThanhSoYTe, HSSKCN_ID);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				string myContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
				// A single record is expected here, not a list; a body holding a JSON array would
				// make deserialization throw.
				PHR_HSSK_CN pHR_HSSK_CN = JsonConvert.DeserializeObject<PHR_HSSK_CN>(myContent);
				if (pHR_HSSK_CN != null)
				{
					return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, pHR_HSSK_CN));
				}
				return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, pHR_HSSK_CN));
			}
			return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, string.Empty));
		}
	}
}
