/*
 * Exposes a Web API over a MongoDB collection of CDA clinical documents. One POST action stores a
 * posted document, and three GET actions look documents up, either by the document id's extension
 * or by an extension among the custodian organization's ids. Each action builds its own client
 * from Spark.Settings.MongoUrl, takes the database name from that URL and opens the collection
 * named after the document type, so the actions share no state apart from the registered
 * serialization convention. Failures go through LogError, and the GET actions turn them into HTTP
 * 500 responses that carry the exception message.
 */
using MongoDB.Bson.Serialization.Conventions;
using MedilinkHL7.SDK.Xml.Cda;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MDB;

namespace Spark.Controllers
{
    public class CDAController : ApiController
    {
        [Route("api/CDA/Insert")]
        [HttpPost]
        public bool Insert([FromBody] POCD_HD000040ClinicalDocument CDAFile)
        {
            try
            {

                // The convention pack makes the serializer leave out null members instead of
                // writing them as BSON nulls, and the filter t => true applies it to every type.
                // It is registered before the collection is obtained, so the insert below is
                // serialized with it in effect.
                string CONVENTION_NAME = "Ignore null values";

                ConventionPack conventions = new ConventionPack();
                conventions.Add(new IgnoreIfNullConvention(true));

                ConventionRegistry.Register(CONVENTION_NAME, conventions, t => true);
                // MongoUrl parses the configured connection string, and its DatabaseName part
                // selects the database, so the configured URL must name one.
                var settings = new MongoUrl(Spark.Settings.MongoUrl);
                var client = new MongoClient(settings);
                var database = client.GetServer().GetDatabase(settings.DatabaseName);
                var entries = database.GetCollection<POCD_HD000040ClinicalDocument>("POCD_HD000040ClinicalDocument");
                try
                {
                    // A driver failure is logged here, rethrown, then logged again by the outer
                    // catch and rethrown to the caller, so true is returned only after the insert
                    // has completed without an exception.
                    entries.Insert(CDAFile);
                }
                catch (Exception ex)
                {
                    this.LogError(ex, 38, "Insert");
                    throw ex;
                }


            }
            catch (Exception e)
            {
                this.LogError(e, 44, "Insert");
                throw e;
            }
            return true;
        }
        [Route("api/CDA/Get")]
        [HttpGet]
        public object Get(
            [FromUri] string IDBenhNhan)
        {

            try
            {
                var settings = new MongoUrl(Spark.Settings.MongoUrl);
                var client = new MongoClient(settings);
                var database = client.GetServer().GetDatabase(settings.DatabaseName);
                var entries = database.GetCollection<POCD_HD000040ClinicalDocument>("POCD_HD000040ClinicalDocument");
                // A null or empty IDBenhNhan skips the query and falls through to return null. A
                // null result therefore means either that no id was given or that no document's
                // id.extension equals it exactly. When several documents match, only the first one
                // the server returns is used.
                if (!string.IsNullOrEmpty(IDBenhNhan))
                {
                    return entries.AsQueryable().Where(w => w.id.extension == IDBenhNhan).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                this.LogError(e, 69, "Get");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
            return null;
        }
        [Route("api/CDA/GetListCDA")]
        [HttpGet]
        public List<POCD_HD000040ClinicalDocument> GetListCDA(
            [FromUri]string IDBenhNhan)
        {
            try
            {
                var settings = new MongoUrl(Spark.Settings.MongoUrl);
                var client = new MongoClient(settings);
                var database = client.GetServer().GetDatabase(settings.DatabaseName);
                var entries = database.GetCollection<POCD_HD000040ClinicalDocument>("POCD_HD000040ClinicalDocument");
                // As in Get, a null or empty IDBenhNhan yields null rather than a list. A given id
                // with no matching documents yields an empty list instead.
                if (!string.IsNullOrEmpty(IDBenhNhan))
                {
                    return entries.AsQueryable().Where(w => w.id.extension == IDBenhNhan).ToList();
                }
            }
            catch (Exception e)
            {
                this.LogError(e, 101, "GetListCDA");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
            return null;
        }
        [Route("api/CDA/SearchCDA")]
        [HttpGet]
        public List<POCD_HD000040ClinicalDocument> SearchCDA(
           [FromUri]string IDBenhVien)
        {
            try
            {
                var settings = new MongoUrl(Spark.Settings.MongoUrl);
                var client = new MongoClient(settings);
                var database = client.GetServer().GetDatabase(settings.DatabaseName);
                var entries = database.GetCollection<POCD_HD000040ClinicalDocument>("POCD_HD000040ClinicalDocument");
                if (!string.IsNullOrEmpty(IDBenhVien))
                {
                    // A document matches when at least one entry in its custodian organization's
                    // id list has an extension equal to IDBenhVien. For example, ids with
                    // extensions "A" and "B" match an IDBenhVien of "B".
                    return entries.AsQueryable().Where(w => w.custodian.assignedCustodian.representedCustodianOrganization.id.Any(s => s.extension == IDBenhVien)).ToList();
                }
            }
            catch (Exception e)
            {
                this.LogError(e, 133, "SearchCDA");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
            return null;
        }
    }
}
