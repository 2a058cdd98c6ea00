// Stands in for the legacy MongoDB C# driver API (MongoClient.GetServer, MongoServer, MongoDatabase,
// MongoCollection) and for the server: each database is a folder under the appSettings key DataFolder
// (App_Data by default), each collection a file of BSON documents written by MongoDB.Bson, so class
// maps, attributes and registered conventions behave as they do with a server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoDB.Driver
{
    /// <summary>A connection string mongodb://host[:port][,...]/database[?options]; only the database name is used.</summary>
    public class MongoUrl
    {
        public MongoUrl(string url)
        {
            if (url == null || !url.StartsWith("mongodb://", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Invalid MongoDB connection string: '" + url + "'.");
            var rest = url.Substring("mongodb://".Length).Split('?')[0];
            var slash = rest.IndexOf('/');
            var name = slash < 0 ? "" : rest.Substring(slash + 1);
            DatabaseName = name == "" ? null : name;
        }

        public string DatabaseName { get; }
    }

    public class MongoClient
    {
        public MongoClient(MongoUrl url)
        {
        }

        public MongoServer GetServer() => new MongoServer();
    }

    public class MongoServer
    {
        public MongoDatabase GetDatabase(string databaseName) => new MongoDatabase(databaseName);
    }

    public class MongoDatabase
    {
        internal MongoDatabase(string name)
        {
            var setting = ConfigurationManager.AppSettings["DataFolder"];
            var root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(setting) ? "App_Data" : setting);
            Folder = Path.Combine(root, name ?? throw new ArgumentNullException(nameof(name)));
        }

        internal string Folder { get; }

        public MongoCollection<BsonDocument> GetCollection(string collectionName) => GetCollection<BsonDocument>(collectionName);

        public MongoCollection<T> GetCollection<T>(string collectionName) => new MongoCollection<T>(this, collectionName);
    }

    public abstract class MongoCollection
    {
        // One lock per collection file, shared by every MongoCollection of this process.
        private static readonly ConcurrentDictionary<string, object> locks = new ConcurrentDictionary<string, object>();
        private readonly string file;

        protected MongoCollection(MongoDatabase database, string name)
        {
            file = Path.GetFullPath(Path.Combine(database.Folder, name + ".bson"));
        }

        private object Lock => locks.GetOrAdd(file, _ => new object());

        /// <summary>Counts the documents that match the query.</summary>
        public long Count(IMongoQuery query) =>
            Documents().Select(d => BsonSerializer.Deserialize<BsonDocument>(d)).LongCount(d => QueryDocument.Matches(d, query.ToBsonDocument()));

        /// <summary>The stored documents, in insertion order, each as a stream of its BSON bytes.</summary>
        protected IEnumerable<Stream> Documents()
        {
            byte[] bytes;
            lock (Lock)
            {
                if (!File.Exists(file)) yield break;
                bytes = File.ReadAllBytes(file);
            }
            for (var at = 0; at < bytes.Length;)
            {
                var length = BitConverter.ToInt32(bytes, at);
                yield return new MemoryStream(bytes, at, length, false);
                at += length;
            }
        }

        protected void Append(BsonDocument document)
        {
            var bytes = document.ToBson();
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = new FileStream(file, FileMode.Append, FileAccess.Write))
                    stream.Write(bytes, 0, bytes.Length);
            }
        }
    }

    public class MongoCollection<TDefaultDocument> : MongoCollection
    {
        internal MongoCollection(MongoDatabase database, string name) : base(database, name)
        {
        }

        /// <summary>
        /// Stores the document. As the driver does, an empty id that has an id generator gets a new
        /// id; as the server does, a document serialized without _id gets an ObjectId.
        /// </summary>
        public void Insert(TDefaultDocument document)
        {
            var serializer = BsonSerializer.LookupSerializer<TDefaultDocument>();
            if (serializer is IBsonIdProvider idProvider && idProvider.GetDocumentId(document, out var id, out _, out var generator)
                && generator != null && generator.IsEmpty(id))
                idProvider.SetDocumentId(document, generator.GenerateId(this, document));
            var bson = document.ToBsonDocument(serializer);
            if (!bson.Contains("_id"))
                bson.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            Append(bson);
        }

        /// <summary>Every document of the collection, read when enumerated.</summary>
        public IEnumerable<TDefaultDocument> FindAll() => Documents().Select(d => BsonSerializer.Deserialize<TDefaultDocument>(d));
    }

    /// <summary>A query in the form the server reads: {field: value, ..., $and: [query, ...]}.</summary>
    public interface IMongoQuery
    {
        BsonDocument ToBsonDocument();
    }

    public class QueryDocument : BsonDocument, IMongoQuery
    {
        public QueryDocument(string name, BsonValue value) : base(name, value)
        {
        }

        public BsonDocument ToBsonDocument() => this;

        /// <summary>As the server matches: a field equals the value, or is an array that holds it; $and needs every query.</summary>
        internal static bool Matches(BsonDocument document, BsonDocument query) =>
            query.All(e => e.Name == "$and"
                ? e.Value.AsBsonArray.All(q => Matches(document, q.AsBsonDocument))
                : document.TryGetValue(e.Name, out var value) && (value.Equals(e.Value) || value is BsonArray array && array.Contains(e.Value)));
    }
}
