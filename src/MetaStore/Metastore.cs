/*
 * Reads MongoDB through the legacy server API. DatabaseContext loads whole collections by type,
 * and MetaContext counts current resources for each supported FHIR type to build a statistics
 * list.
 */
using Hl7.Fhir.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using MongoDB.Driver.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spark.MetaStore
{
    public class DatabaseContext
    {
        /// <summary>
        /// Opens a new client from Settings.MongoUrl on every call and loads the whole collection
        /// named by typeof(T).ToString(), the namespace-qualified type name, into memory. Any
        /// failure is swallowed and returns null rather than an empty list.
        /// </summary>
        public IList<T> GetCollection<T>()
        {
            try
            {
                var url = new MongoUrl(Settings.MongoUrl);
                var client = new MongoClient(url);
                var server = client.GetServer();
                var database = server.GetDatabase(url.DatabaseName);
                var collection = database.GetCollection<T>(typeof(T).ToString());
                return collection.FindAll().ToList();
            }
            catch
            {

            }
            return null;
        }


    }
    public class MetaContext
    {
        private MongoDatabase db;
        private MongoCollection collection;
        public MetaContext(MongoDatabase db)
        {
            this.db = db;
            this.collection = db.GetCollection("resources");
        }

        public List<ResourceStat> GetResourceStats()
        {
            var resStats = new List<ResourceStat>();

            var types = ModelInfo.SupportedResources;
            foreach (var type in types)
            {
                var query = MongoDB.Driver.Builders.Query.And(MongoDB.Driver.Builders.Query.EQ("@typename", type), MongoDB.Driver.Builders.Query.EQ("@state", "current"));
                
                var count = collection.Count(query);

                resStats.Add(new ResourceStat { ResourceName = type, Count = count });
            }

            return resStats;
        }
    }
    public struct ResourceStat
    {
        public string ResourceName { get; set; }

        public Int64 Count { get; set; }
    }

    public class VmStatistics
    {
        public List<ResourceStat> ResourceStats;
    }
}
