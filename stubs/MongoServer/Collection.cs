// Part of the MongoDB stand-in (see InMemoryMongoServer.cs): one collection's documents and
// indexes, and the write commands on them.
using MongoDB.Bson;

namespace MongoStandIn;

internal sealed class Collection(string fullName)
{
    private const int DUPLICATE_KEY = 11000;

    private readonly List<BsonDocument> _documents = [];
    private readonly List<Index> _indexes = [new("_id_", new BsonDocument("_id", 1), true)];

    public string FullName { get; } = fullName;

    public List<BsonDocument> Match(BsonDocument filter) => _documents.Where(d => Query.Matches(d, filter)).ToList();

    public BsonDocument Insert(BsonArray documents, bool ordered)
    {
        var inserted = 0;
        var writeErrors = new BsonArray();
        for (var i = 0; i < documents.Count; i++)
        {
            var document = documents[i].AsBsonDocument.DeepClone().AsBsonDocument;
            if (!document.Contains("_id"))
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));

            var duplicate = FindDuplicate(document, null);
            if (duplicate is not null)
            {
                writeErrors.Add(DuplicateError(i, duplicate, document));
                if (ordered) break;
                continue;
            }

            _documents.Add(document);
            inserted++;
        }
        return Written(inserted, writeErrors);
    }

    /// <summary>
    /// Replacement updates only: the first matching document is replaced, keeping its _id.
    /// </summary>
    public BsonDocument Update(BsonArray updates)
    {
        int matched = 0, modified = 0;
        var upserted = new BsonArray();
        var writeErrors = new BsonArray();
        for (var i = 0; i < updates.Count; i++)
        {
            var statement = updates[i].AsBsonDocument;
            // An update with operators such as $set, or a pipeline update, throws here and comes
            // back to the driver as a BadValue error, while MongoDB applies it.
            var replacement = statement["u"] as BsonDocument ?? throw new NotSupportedException("pipeline updates");
            if (replacement.Names.Any(name => name.StartsWith('$')))
                throw new NotSupportedException($"update operators in {replacement}");

            var target = _documents.FirstOrDefault(d => Query.Matches(d, statement["q"].AsBsonDocument));
            var document = replacement.DeepClone().AsBsonDocument;
            if (target is null && !statement.GetValue("upsert", false).ToBoolean())
                continue;

            var id = target?["_id"] ?? document.GetValue("_id", ObjectId.GenerateNewId());
            document.Remove("_id");
            document.InsertAt(0, new BsonElement("_id", id));

            var duplicate = FindDuplicate(document, target);
            if (duplicate is not null)
            {
                writeErrors.Add(DuplicateError(i, duplicate, document));
                // The first duplicate ends the batch even when the command asks for an unordered
                // update, because ordered is not read here; MongoDB goes on with the remaining
                // statements.
                break;
            }

            matched++;
            if (target is null)
            {
                _documents.Add(document);
                upserted.Add(new BsonDocument { { "index", i }, { "_id", id } });
                continue;
            }

            if (!document.Equals(target))
                modified++;
            _documents[_documents.IndexOf(target)] = document;
        }

        var answer = Written(matched, writeErrors);
        answer.InsertAt(1, new BsonElement("nModified", modified));
        if (upserted.Count > 0)
            answer["upserted"] = upserted;
        return answer;
    }

    public BsonDocument Delete(BsonArray deletes)
    {
        var deleted = 0;
        foreach (var statement in deletes.Select(d => d.AsBsonDocument))
        {
            var matches = Match(statement["q"].AsBsonDocument);
            foreach (var document in statement.GetValue("limit", 0).ToInt32() == 1 ? matches.Take(1) : matches)
            {
                _documents.Remove(document);
                deleted++;
            }
        }
        return Written(deleted, []);
    }

    /// <summary>
    /// An index of a name already held is left as it is; a unique index refuses data that already
    /// holds a duplicate.
    /// </summary>
    public BsonDocument CreateIndexes(BsonArray specifications)
    {
        var before = _indexes.Count;
        foreach (var specification in specifications.Select(s => s.AsBsonDocument))
        {
            var index = new Index(specification["name"].AsString, specification["key"].AsBsonDocument, specification.GetValue("unique", false).ToBoolean());
            // MongoDB refuses an index whose name is taken but whose key or options differ; here
            // it is skipped without error.
            if (_indexes.Any(i => i.Name == index.Name))
                continue;

            if (index.Unique && _documents.Select(index.KeyOf).GroupBy(k => k.ToJson()).Any(g => g.Count() > 1))
                return InMemoryMongoServer.Error(DUPLICATE_KEY, "DuplicateKey", $"E11000 duplicate key error collection: {FullName} index: {index.Name}");

            _indexes.Add(index);
        }

        return InMemoryMongoServer.Ok(new BsonDocument
        {
            { "createdCollectionAutomatically", false },
            { "numIndexesBefore", before },
            { "numIndexesAfter", _indexes.Count },
        });
    }

    private Index? FindDuplicate(BsonDocument document, BsonDocument? replaced) =>
        _indexes.Where(i => i.Unique).FirstOrDefault(index =>
        {
            // An array field is keyed as the whole array, not element by element as in MongoDB's
            // multikey indexes.
            var key = index.KeyOf(document);
            return _documents.Any(d => !ReferenceEquals(d, replaced) && index.KeyOf(d).Equals(key));
        });

    private BsonDocument DuplicateError(int position, Index index, BsonDocument document) => new()
    {
        { "index", position },
        { "code", DUPLICATE_KEY },
        { "errmsg", $"E11000 duplicate key error collection: {FullName} index: {index.Name} dup key: {index.KeyOf(document).ToJson()}" },
    };

    private static BsonDocument Written(int count, BsonArray writeErrors)
    {
        var answer = new BsonDocument("n", count);
        if (writeErrors.Count > 0)
            answer["writeErrors"] = writeErrors;
        return InMemoryMongoServer.Ok(answer);
    }

    private sealed record Index(string Name, BsonDocument Keys, bool Unique)
    {
        /// <summary>
        /// The document's value for each key path, null where it has none.
        /// </summary>
        public BsonArray KeyOf(BsonDocument document) =>
            new(Keys.Names.Select(path => Query.Values(document, path).FirstOrDefault() ?? BsonNull.Value));
    }
}
