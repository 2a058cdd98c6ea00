// Stands in for the query builder of the legacy MongoDB C# driver (MongoDB.Driver.Builders.Query).
using System.Linq;
using MongoDB.Bson;

namespace MongoDB.Driver.Builders
{
    public static class Query
    {
        public static IMongoQuery EQ(string name, BsonValue value) => new QueryDocument(name, value);

        public static IMongoQuery And(params IMongoQuery[] queries) =>
            new QueryDocument("$and", new BsonArray(queries.Select(q => q.ToBsonDocument())));
    }
}
