// Stand-in for the Spark FHIR engine's service and its Mongo store (the engine is not served):
// resources are FHIR JSON documents of the "resources" collection, with "@typename" and
// "@state" ("current") beside the resource's own fields.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;
using MongoDB.Bson;
using MongoDB.Driver;
using Spark.Engine.Core;
using Spark.Store.Mongo;

namespace Spark.Store.Mongo
{
    public static class MongoDatabaseFactory
    {
        public static MongoDatabase GetMongoDatabase(string url)
        {
            var mongoUrl = new MongoUrl(url);
            return new MongoClient(mongoUrl).GetServer().GetDatabase(mongoUrl.DatabaseName);
        }
    }
}

namespace Spark.Service
{
    public interface IFhirService
    {
        FhirResponse Read(Key key, ConditionalHeaderParameters parameters);
        FhirResponse Search(string type, SearchParams searchCommand, int start);
    }

    public class FhirService : IFhirService
    {
        private readonly MongoDatabase db;

        public FhirService(string mongoUrl)
        {
            db = MongoDatabaseFactory.GetMongoDatabase(mongoUrl);
        }

        public FhirResponse Read(Key key, ConditionalHeaderParameters parameters)
        {
            var document = Current(key.TypeName).FirstOrDefault(d => d.GetValue("id", "").ToString() == key.ResourceId);
            return document == null ? new FhirResponse(HttpStatusCode.NotFound) : new FhirResponse(HttpStatusCode.OK, Parse(document));
        }

        /// <summary>
        /// The current resources of a type that have every identifier asked for (FHIR ANDs
        /// repeated parameters, and a comma list asks for any one of its values), from the offset
        /// start; other parameters are not supported.
        /// </summary>
        public FhirResponse Search(string type, SearchParams searchCommand, int start)
        {
            var identifiers = searchCommand.Parameters.Where(p => p.Item1 == "identifier").Select(p => p.Item2).ToList();
            var matches = Current(type).Where(d => identifiers.All(value => value.Split(',').Any(Identifiers(d).Contains))).ToList();
            var bundle = new Bundle { Type = Bundle.BundleType.Searchset, Total = matches.Count };
            bundle.Entry = matches.Skip(start).Select(d => new Bundle.EntryComponent { Resource = Parse(d) }).ToList();
            return new FhirResponse(HttpStatusCode.OK, bundle);
        }

        private IEnumerable<BsonDocument> Current(string type) =>
            db.GetCollection("resources").FindAll().Where(d => d.GetValue("@typename", "").ToString() == type && d.GetValue("@state", "").ToString() == "current");

        private static IEnumerable<string> Identifiers(BsonDocument document)
        {
            var identifier = document.GetValue("identifier", new BsonArray());
            return (identifier.IsBsonArray ? identifier.AsBsonArray : new BsonArray { identifier })
                .OfType<BsonDocument>().Select(i => i.GetValue("value", "").ToString());
        }

        private static Resource Parse(BsonDocument document)
        {
            var json = new BsonDocument(document.Where(e => e.Name != "_id" && !e.Name.StartsWith("@")));
            return new FhirJsonParser().Parse<Resource>(json.ToJson());
        }
    }
}
