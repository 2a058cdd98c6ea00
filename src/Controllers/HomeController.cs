/*
 * Serves the site's home, statistics and configuration pages. The constructor opens a Mongo
 * database from the given URL, and Overview hands it to MetaContext to gather statistics for each
 * resource. CauHinh copies connection settings for five backends from Settings into a ConfigModel
 * for the edit form. SaveCauHinh takes the posted form and writes each value back to appSettings
 * through UpdateAppSettings, one key per call. Passwords and every DWH value pass through
 * Database.EnCode before they are stored.
 */
using System;
using System.Timers;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using System.ServiceModel;
using System.Configuration;
using System.Runtime.Caching;

using MongoDB.Driver;

using Spark.Store.Mongo;
using Spark.MetaStore;
using Spark.Models;
using FendavexDatabases;

using EHR.DataService;

using Hl7.Fhir.Rest;
using Hl7.Fhir.Model;
using Spark.Engine.Core;
using Spark.Service;

namespace Spark.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Set once in the constructor; only Overview reads it.
        /// </summary>
        MongoDatabase db;

		public HomeController(String mongoUrl)
		{
			db = MongoDatabaseFactory.GetMongoDatabase(mongoUrl);
		}

        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";
            return View();
        }

        public ActionResult Overview()
        {
            // A new MetaContext is built on each request over the controller's shared database
            // handle.
            var metaContext = new MetaContext(this.db);
            var model = new VmStatistics();
            model.ResourceStats = metaContext.GetResourceStats();
            return View(model);
        }
        public ActionResult CauHinh()
        {
            ViewBag.Title = "Cấu hình";
            // The form is filled with whatever Settings exposes for each key, grouped as EHR, THE,
            // PHR, HPHR and DWH.
            ConfigModel config = new ConfigModel();
            config.EHRHost = Settings.EHRHost;
            config.EHRUserID = Settings.EHRUserID;
            config.EHRDatabase = Settings.EHRDatabase;
            config.EHRPassword = Settings.EHRPassword;

            config.THEDiaChiACS = Settings.THEDiaChiACS;
            config.THEDiaChiCOS = Settings.THEDiaChiCOS;
            config.THEUserName = Settings.THEUserName;
            config.THEPassword = Settings.THEPassword;

            config.PHRHost = Settings.PHRHost;
            config.PHRUserID = Settings.PHRUserID;
            config.PHRDatabase = Settings.PHRDatabase;
            config.PHRPassword = Settings.PHRPassword;

            config.HPHRHost = Settings.HPHRHost;
            config.HPHRUserID = Settings.HPHRUserID;
            config.HPHRDatabase = Settings.HPHRDatabase;
            config.HPHRPassword = Settings.HPHRPassword;

            config.DWHHost = Settings.DWHHost;
            config.DWHPort = Settings.DWHPort;
            config.DWHUser = Settings.DWHUser;
            config.DWHDatabase = Settings.DWHDatabase;
            config.DWHPassword = Settings.DWHPassword;
            
            return View(config);
        }
        /// <summary>
        /// Opens the application root's web configuration when an HTTP request is in progress, and
        /// the executable's configuration otherwise. It then adds or overwrites one appSettings key
        /// and saves. Each call opens and saves the file on its own, so one form save writes it
        /// twenty times.
        /// </summary>
        private void UpdateAppSettings(string key, string value)
        {
            System.Configuration.Configuration configuration;
            if (System.Web.HttpContext.Current != null)
            {
                configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            }
            else
            {
                configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;
            // The collection's indexer returns null for a missing key, so an absent key is added
            // instead of being assigned.
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
            configuration.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, later reads through ConfigurationManager.AppSettings could
            // still return the cached value from before the save.
            ConfigurationManager.RefreshSection(configuration.AppSettings.SectionInformation.Name);
        }
        [HttpPost]
        public ActionResult SaveCauHinh(ConfigModel config)
        {
            // If either check fails, the form view is rendered again and nothing is written.
            if (ModelState.IsValid && config != null)
            {
                UpdateAppSettings("EHRHost", config.EHRHost);
                UpdateAppSettings("EHRUserID", config.EHRUserID);
                UpdateAppSettings("EHRDatabase", config.EHRDatabase);
                // Only the encoded password is written, and the plain value never reaches the
                // file.
                string Encode = Database.EnCode(config.EHRPassword);
                UpdateAppSettings("EHRPassword", Encode);

                UpdateAppSettings("THEDiaChiACS", config.THEDiaChiACS);
                UpdateAppSettings("THEDiaChiCOS", config.THEDiaChiCOS);
                UpdateAppSettings("THEUserName", config.THEUserName);
                Encode = Database.EnCode(config.THEPassword);
                UpdateAppSettings("THEPassword", Encode);

                UpdateAppSettings("PHRHost", config.PHRHost);
                UpdateAppSettings("PHRUserID", config.PHRUserID);
                UpdateAppSettings("PHRDatabase", config.PHRDatabase);
                Encode = Database.EnCode(config.PHRPassword);
                UpdateAppSettings("PHRPassword", Encode);

                UpdateAppSettings("HPHRHost", config.HPHRHost);
                UpdateAppSettings("HPHRUserID", config.HPHRUserID);
                UpdateAppSettings("HPHRDatabase", config.HPHRDatabase);
                Encode = Database.EnCode(config.HPHRPassword);
                UpdateAppSettings("HPHRPassword", Encode);

                // Unlike the other groups, all five DWH values are encoded, host and port
                // included. The port is turned into a string first.
                Encode = Database.EnCode(config.DWHHost);
                UpdateAppSettings("DWHHost", Encode);
                Encode = Database.EnCode(config.DWHPort.ToString());
                UpdateAppSettings("DWHPort", Encode);
                Encode = Database.EnCode(config.DWHUser);
                UpdateAppSettings("DWHUser", Encode);
                Encode = Database.EnCode(config.DWHDatabase);
                UpdateAppSettings("DWHDatabase", Encode);
                Encode = Database.EnCode(config.DWHPassword);
                UpdateAppSettings("DWHPassword", Encode);
            }
            else
            {
                return View("CauHinh");
            }
            // After saving, the Index view is rendered directly from this action rather than by a
            // redirect.
            return View("Index");
        }
    }
}
