/*
 * Serves the Maintenance index and initialization pages. Both actions only render their default
 * views, with no model.
 */
using System;
using System.Web.Mvc;

using Spark.Store.Mongo;

using Hl7.Fhir.Model;
using Newtonsoft.Json;

namespace Spark.Controllers
{
    public class MaintenanceController : Controller
    {
        //
        // GET: /Maintenance/

        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Initialize()
        {
            return View();
        }
    }
}
