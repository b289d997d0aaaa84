/*
 * Wraps one LiteDB database and gives the repositories its mapper and named collections. Each
 * repository calls GetCollection once in its constructor and uses Mapper to convert values to and
 * from BSON.
 */
using LiteDB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.IO;

namespace BradaRio.Shared.Database;

public interface IDatabase
{
    BsonMapper Mapper { get; }
    ILiteCollection<BsonDocument> GetCollection(string name);
    ILiteCollection<T> GetCollection<T>(string name);
}

public sealed class Database : IDatabase, IDisposable
{
    private readonly LiteDatabase _db;

    public Database(IConfiguration configuration, IOptions<DatabaseOptions> options)
    {
        // The option value is the name of an entry under ConnectionStrings, which is then looked
        // up, not the connection string itself.
        _db = new LiteDatabase(configuration.GetConnectionString(options.Value.ConnectionString));
    }

    public Database(Stream stream)
    {
        _db = new LiteDatabase(stream);
    }

    public BsonMapper Mapper => _db.Mapper;

    public ILiteCollection<BsonDocument> GetCollection(string name)
    {
        return _db.GetCollection(name);
    }

    public ILiteCollection<T> GetCollection<T>(string name)
    {
        return _db.GetCollection<T>(name);
    }

    public void Dispose()
    {
        _db.Dispose();
    }
}
