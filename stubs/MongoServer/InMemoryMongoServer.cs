// Stand-in for a MongoDB server, which cannot be had on these machines: a small server on 127.0.0.1
// that speaks the part of MongoDB's wire protocol that MongoDB.Driver 3.14 uses for the Identity
// module (the handshake, find, insert, update, delete, aggregate counts, createIndexes) and keeps
// every collection in memory. BSON itself is read and written by the MongoDB.Bson package.
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStandIn;

public sealed class InMemoryMongoServer : IDisposable
{
    private const int OP_REPLY = 1;
    private const int OP_QUERY = 2004;
    private const int OP_MSG = 2013;
    private const int MORE_TO_COME = 2;
    private const int CHECKSUM_PRESENT = 1;

    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Every collection lives only in this dictionary, so its data is gone with the server object,
    /// unlike the stored data of a MongoDB server.
    /// </summary>
    private readonly Dictionary<string, Collection> _collections = [];
    private int _lastRequestId;
    private int _lastConnectionId;

    /// <summary>
    /// Starts listening on 127.0.0.1 at the port given, or at a free one for 0.
    /// </summary>
    public InMemoryMongoServer(int port = 0, Action<string>? log = null)
    {
        Log = log;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptAsync();
    }

    public int Port { get; }

    public string ConnectionString => $"mongodb://127.0.0.1:{Port}/?directConnection=true";

    /// <summary>
    /// Receives each command's name and every request the server cannot answer.
    /// </summary>
    public Action<string>? Log { get; set; }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptAsync()
    {
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var client = await _listener.AcceptTcpClientAsync(_stop.Token);
                _ = ServeAsync(client);
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or ObjectDisposedException or SocketException)
        {
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        var connectionId = Interlocked.Increment(ref _lastConnectionId);
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[16];
                while (!_stop.IsCancellationRequested)
                {
                    await stream.ReadExactlyAsync(header, _stop.Token);
                    var message = new byte[BitConverter.ToInt32(header, 0) - 16];
                    await stream.ReadExactlyAsync(message, _stop.Token);
                    var requestId = BitConverter.ToInt32(header, 4);
                    var reply = BitConverter.ToInt32(header, 12) switch
                    {
                        OP_QUERY => AnswerQuery(message, requestId, connectionId),
                        OP_MSG => AnswerMessage(message, requestId, connectionId),
                        var opCode => Refuse($"opCode {opCode}"),
                    };
                    if (reply is not null)
                        await stream.WriteAsync(reply, _stop.Token);
                }
            }
            catch (Exception exception) when (exception is IOException or EndOfStreamException or OperationCanceledException or ObjectDisposedException or SocketException)
            {
            }
        }
    }

    private byte[]? Refuse(string what)
    {
        Log?.Invoke($"unsupported: {what}");
        return null;
    }

    /// <summary>
    /// The legacy OP_QUERY, which the driver sends only for its first hello on a connection.
    /// </summary>
    private byte[] AnswerQuery(byte[] message, int requestId, int connectionId)
    {
        var position = 4;
        var collectionName = ReadCString(message, ref position);
        position += 8;
        var query = ReadDocument(message, ref position);
        if (query.TryGetValue("$query", out var wrapped))
            query = wrapped.AsBsonDocument;

        var answer = Run(query, collectionName.Split('.')[0], connectionId).ToBson();
        using var reply = new MemoryStream();
        using var writer = new BinaryWriter(reply);
        WriteHeader(writer, 16 + 20 + answer.Length, requestId, OP_REPLY);
        writer.Write(0);
        writer.Write(0L);
        writer.Write(0);
        writer.Write(1);
        writer.Write(answer);
        return reply.ToArray();
    }

    /// <summary>
    /// OP_MSG: the body section, with each document sequence section joined into it as an array.
    /// </summary>
    private byte[]? AnswerMessage(byte[] message, int requestId, int connectionId)
    {
        var flags = BitConverter.ToInt32(message, 0);
        // A trailing checksum is cut off without being checked, while MongoDB verifies it.
        var end = message.Length - ((flags & CHECKSUM_PRESENT) != 0 ? 4 : 0);
        var position = 4;
        BsonDocument body = [];
        var sequences = new List<BsonElement>();
        while (position < end)
        {
            var kind = message[position++];
            if (kind == 0)
            {
                body = ReadDocument(message, ref position);
                continue;
            }

            var sectionEnd = position + BitConverter.ToInt32(message, position);
            position += 4;
            var identifier = ReadCString(message, ref position);
            var documents = new BsonArray();
            while (position < sectionEnd)
                documents.Add(ReadDocument(message, ref position));
            sequences.Add(new BsonElement(identifier, documents));
        }

        foreach (var sequence in sequences)
            body[sequence.Name] = sequence.Value;

        var answer = Run(body, body.GetValue("$db", "admin").AsString, connectionId).ToBson();
        if ((flags & MORE_TO_COME) != 0)
            return null;

        using var reply = new MemoryStream();
        using var writer = new BinaryWriter(reply);
        WriteHeader(writer, 16 + 5 + answer.Length, requestId, OP_MSG);
        writer.Write(0);
        writer.Write((byte)0);
        writer.Write(answer);
        return reply.ToArray();
    }

    private void WriteHeader(BinaryWriter writer, int length, int responseTo, int opCode)
    {
        writer.Write(length);
        writer.Write(Interlocked.Increment(ref _lastRequestId));
        writer.Write(responseTo);
        writer.Write(opCode);
    }

    private static string ReadCString(byte[] message, ref int position)
    {
        var end = Array.IndexOf(message, (byte)0, position);
        var text = Encoding.UTF8.GetString(message, position, end - position);
        position = end + 1;
        return text;
    }

    private static BsonDocument ReadDocument(byte[] message, ref int position)
    {
        var length = BitConverter.ToInt32(message, position);
        var document = BsonSerializer.Deserialize<BsonDocument>(message.AsSpan(position, length).ToArray());
        position += length;
        return document;
    }

    private BsonDocument Run(BsonDocument command, string database, int connectionId)
    {
        var name = command.GetElement(0).Name;
        Log?.Invoke($"{database}: {command.ToJson()}");
        try
        {
            lock (_collections)
            {
                return name switch
                {
                    "hello" or "isMaster" or "ismaster" => Hello(connectionId),
                    "ping" or "endSessions" => Ok(),
                    "buildInfo" or "buildinfo" => Ok(new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } } }),
                    "killCursors" => Ok(new BsonDocument("cursorsKilled", command.GetValue("cursors", new BsonArray()))),
                    "find" => Find(Collection(database, command), command),
                    "aggregate" => Aggregate(Collection(database, command), command),
                    "insert" => Collection(database, command).Insert(command["documents"].AsBsonArray, command.GetValue("ordered", true).ToBoolean()),
                    "update" => Collection(database, command).Update(command["updates"].AsBsonArray),
                    "delete" => Collection(database, command).Delete(command["deletes"].AsBsonArray),
                    "createIndexes" => Collection(database, command).CreateIndexes(command["indexes"].AsBsonArray),
                    _ => Error(59, "CommandNotFound", $"no such command: '{name}'"),
                };
            }
        }
        catch (Exception exception) when (exception is NotSupportedException or InvalidOperationException or InvalidCastException or KeyNotFoundException)
        {
            Log?.Invoke($"unsupported: {exception.Message}");
            return Error(2, "BadValue", exception.Message);
        }
    }

    private Collection Collection(string database, BsonDocument command)
    {
        var fullName = $"{database}.{command[0].AsString}";
        if (!_collections.TryGetValue(fullName, out var collection))
            _collections[fullName] = collection = new Collection(fullName);
        return collection;
    }

    private static BsonDocument Hello(int connectionId) => Ok(new BsonDocument
    {
        { "helloOk", true },
        { "ismaster", true },
        { "isWritablePrimary", true },
        { "maxBsonObjectSize", 16 * 1024 * 1024 },
        { "maxMessageSizeBytes", 48_000_000 },
        { "maxWriteBatchSize", 100_000 },
        { "localTime", DateTime.UtcNow },
        { "logicalSessionTimeoutMinutes", 30 },
        { "connectionId", connectionId },
        { "minWireVersion", 0 },
        { "maxWireVersion", 21 },
        { "readOnly", false },
    });

    private static BsonDocument Find(Collection collection, BsonDocument command)
    {
        IEnumerable<BsonDocument> documents = collection.Match(command.GetValue("filter", new BsonDocument()).AsBsonDocument);
        if (command.TryGetValue("sort", out var sort))
            documents = Query.Sort(documents, sort.AsBsonDocument);
        if (command.TryGetValue("skip", out var skip))
            documents = documents.Skip(skip.ToInt32());
        if (command.TryGetValue("limit", out var limit) && limit.ToInt32() != 0)
            documents = documents.Take(Math.Abs(limit.ToInt32()));
        if (command.TryGetValue("projection", out var projection))
            documents = documents.Select(d => Query.Project(d, projection.AsBsonDocument));
        return Cursor(collection, documents);
    }

    private static BsonDocument Aggregate(Collection collection, BsonDocument command)
    {
        IEnumerable<BsonDocument> documents = collection.Match([]);
        foreach (var stage in command["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            documents = stage.Name switch
            {
                "$match" => documents.Where(d => Query.Matches(d, stage.Value.AsBsonDocument)).ToList(),
                "$sort" => Query.Sort(documents, stage.Value.AsBsonDocument),
                "$skip" => documents.Skip(stage.Value.ToInt32()),
                "$limit" => documents.Take(stage.Value.ToInt32()),
                "$group" => Query.Group(documents.ToList(), stage.Value.AsBsonDocument),
                _ => throw new NotSupportedException($"aggregation stage {stage.Name}"),
            };
        }
        return Cursor(collection, documents);
    }

    /// <summary>
    /// The whole result goes into the first batch with cursor id 0, and batchSize is not read, so
    /// the driver never needs getMore; MongoDB caps a first batch (101 documents by default for
    /// find) and keeps a live cursor for the rest.
    /// </summary>
    private static BsonDocument Cursor(Collection collection, IEnumerable<BsonDocument> documents) =>
        Ok(new BsonDocument("cursor", new BsonDocument
        {
            { "firstBatch", new BsonArray(documents.Select(d => d.DeepClone())) },
            { "id", 0L },
            { "ns", collection.FullName },
        }));

    internal static BsonDocument Ok(BsonDocument? fields = null)
    {
        var answer = fields ?? [];
        answer["ok"] = 1.0;
        return answer;
    }

    internal static BsonDocument Error(int code, string codeName, string message) =>
        new() { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
}
