/*
 * Serves an HTTP GET that returns the whole dmxetnghiem list. It reads from a cache keyed by the
 * list name and MaTinhThanhSoYTe, and on a miss falls back to the dmxetnghiem collection from
 * GetDatabaseHL7, which then refills the cache. Each call logs start and stop with a per-call GUID
 * and the elapsed time, and records a Tracking entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using MongoDB.Bson;
using MongoDB.Driver;
using MDB;
using Spark.Models;
using Spark.Controllers;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using System.Data.Entity;
using System.Diagnostics;
using System.Web.Http.Cors;
using System.Data.Entity.Validation;
using EHR.DataService;
using EHR;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        #region My-APIs

        #region DM Xét nghiệm

        [HttpGet]
        [Route("api/EHR/LoadDMXetNghiem")]
        public List<Models.dmxetnghiem> LoadDMXetNghiem([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                var danhMucName = "dmxetnghiem"; 
                Stopwatch stopwatch = new Stopwatch();
                var transactionId = Guid.NewGuid().ToString();
                stopwatch.Start();
                try
                {
                    this.Log("Start LoadDanhMuc of " + danhMucName + ": '" + transactionId +"'");
                    List<Models.dmxetnghiem> lst = new List<Models.dmxetnghiem>();
                    // The cast uses as, so a cached value of another type becomes null and is
                    // handled like a cache miss.
                    lst = LoadCache<Models.dmxetnghiem>(danhMucName, MaTinhThanhSoYTe) as List<Models.dmxetnghiem>;
                    // An empty cached list also counts as a miss, so an empty collection is
                    // re-read from the database on every call.
                    if (lst == null || lst.Count == 0)
                    {
                        var database = GetDatabaseHL7();
                        var collection = database.GetCollection<Models.dmxetnghiem>("dmxetnghiem");

                        lst = collection.AsQueryable().ToList();
                        // Stores the full list under the same name and MaTinhThanhSoYTe key that
                        // LoadCache reads.
                        AddCache(lst, danhMucName, MaTinhThanhSoYTe);
                        return lst;
                    }
                    else
                    {
                        // ToList returns a new list, so callers adding or removing items do not
                        // change the cached list.
                        return lst.ToList();
                    }

                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    // The error is logged here and again by the outer handler, so one failure
                    // writes two error entries.
                    throw ex;
                }
                finally
                {
                    // Tracking runs in finally on both success and failure, and any exception it
                    // throws is swallowed so it cannot replace the result or the original error.
                    try
                    {
                        Tracking track = new Tracking
                        {
                            Table = danhMucName,
                            NoiDung = "LoadDanhMuc: " + danhMucName,
                            Computer = getHost(),
                            Ngay = DateTime.Now
                        };
                        SaveTrackingAsync(track);
                    }
                    catch
                    {
                    }
                    stopwatch.Stop();

                    this.Log("Stop LoadDanhMuc of " + danhMucName + ": '" + transactionId + "'. Total " + stopwatch.ElapsedMilliseconds.ToString() + " ms");
                }

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The wrapping exception keeps only the original message, with the fixed text
                // appended after a line break.
                throw new Exception(ex.Message + "\n" + "Không load đươc danh mục xét nghiệm");
            }
        }

        #endregion

        #endregion
    }
}
