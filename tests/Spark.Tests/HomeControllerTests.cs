/*
 * Checks HomeController against the Mongo store and the application's configuration file. The
 * overview test counts Substance resources before and after inserting raw documents, so it depends
 * only on the difference and not on what the collection already holds. The settings tests read the
 * model that CauHinh shows, change it, save it through SaveCauHinh and read the written
 * appSettings back. The configuration file's bytes are restored afterwards whatever the outcome.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using FendavexDatabases;
using MongoDB.Bson;
using Spark.Controllers;
using Spark.MetaStore;
using Spark.Models;
using Spark.Store.Mongo;
using Xunit;

namespace Spark.Tests
{
    public class HomeControllerTests
    {
        [Fact]
        public void Overview_CountsTheCurrentResourcesOfEachType()
        {
            // Builds a new controller on each call and takes the Substance count from the view
            // model. Single throws if the statistics hold no Substance entry, or more than one.
            long Substances() => ((VmStatistics)((ViewResult)new HomeController(Settings.MongoUrl).Overview()).Model)
                .ResourceStats.Single(stat => stat.ResourceName == "Substance").Count;
            var before = Substances();
            var resources = MongoDatabaseFactory.GetMongoDatabase(Settings.MongoUrl).GetCollection("resources");
            // Two current Substances, one superseded Substance and one current Patient go in. Only
            // the two current Substances should raise the count, so the expected rise is 2.
            foreach (var state in new[] { "current", "current", "superseded" })
                resources.Insert(new BsonDocument { { "@typename", "Substance" }, { "@state", state }, { "id", Guid.NewGuid().ToString() } });
            resources.Insert(new BsonDocument { { "@typename", "Patient" }, { "@state", "current" }, { "id", Guid.NewGuid().ToString() } });

            Assert.Equal(before + 2, Substances());
        }

        [Fact]
        public void SaveCauHinh_WritesTheShownSettingsWithPasswordsAndWarehouseEncoded()
        {
            var config = (ConfigModel)((ViewResult)new HomeController(Settings.MongoUrl).CauHinh()).Model;
            Assert.Equal(Settings.DWHDatabase, config.DWHDatabase);
            config.PHRPassword = "phr-" + Guid.NewGuid();
            config.DWHUser = "dwh-" + Guid.NewGuid();

            var file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            // The whole file is kept as raw bytes so the finally block can write it back exactly,
            // and later tests start from the same settings.
            var original = File.ReadAllBytes(file);
            ViewResult result;
            KeyValueConfigurationCollection saved;
            try
            {
                result = (ViewResult)new HomeController(Settings.MongoUrl).SaveCauHinh(config);
                // Mono's RefreshSection leaves ConfigurationManager.AppSettings as it was: read the file anew.
                saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            }
            finally
            {
                File.WriteAllBytes(file, original);
            }

            Assert.Equal("Index", result.ViewName);
            Assert.Equal(config.PHRHost, saved["PHRHost"].Value);
            // The password and the warehouse user are compared in encoded form. The port is
            // decoded from the file before it is compared, so its stored form is encoded too.
            Assert.Equal(Database.EnCode(config.PHRPassword), saved["PHRPassword"].Value);
            Assert.Equal(Database.EnCode(config.DWHUser), saved["DWHUser"].Value);
            Assert.Equal(config.DWHPort.ToString(), Database.DeCode(saved["DWHPort"].Value));
        }

        [Fact]
        public void SaveCauHinh_InvalidFormAnswersCauHinh()
        {
            var controller = new HomeController(Settings.MongoUrl);
            // A model error alone makes the form invalid, so even an empty ConfigModel is answered
            // with the CauHinh view instead of being saved.
            controller.ModelState.AddModelError("DWHPort", "Port không hợp lệ");

            Assert.Equal("CauHinh", ((ViewResult)controller.SaveCauHinh(new ConfigModel())).ViewName);
        }
    }
}
