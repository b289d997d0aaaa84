/*
 * Keeps settings in the LiteDB collection "settings", one document per key, with the key as _id
 * and the serialized value in Value. Writes use upsert, so setting an existing key replaces its
 * value.
 */
using LiteDB;
using System.Linq;

namespace BradaRio.Shared.Database;

public class SettingsRepository : ISettingsRepository
{
    private readonly IDatabase _database;
    private readonly ILiteCollection<BsonDocument> _collection;

    public SettingsRepository(IDatabase database)
    {
        _database = database;
        _collection = _database.GetCollection("settings");
    }

    public T GetSetting<T>(string key, T? defaultValue = default)
    {
        var entry = _collection.FindById(key);

        if (entry == null)
            return defaultValue;

        return _database.Mapper.Deserialize<T>(entry["Value"]);
    }

    public object GetSetting(string key)
    {
        var entry = _collection.FindById(key);
        if (entry == null)
            return null;

        // Returns the underlying BSON value with no mapping to a type, unlike the generic
        // overload.
        return entry["Value"].RawValue;
    }

    public void SetSetting<T>(string key, T value)
    {
        var entry = new BsonDocument
        {
            ["_id"] = key,
            ["Value"] = _database.Mapper.Serialize(value)
        };

        _collection.Upsert(entry);
    }

    public void DeleteSetting(string key)
    {
        _collection.Delete(key);
    }

    public string[] GetKeys()
    {
        // AsString expects every _id to be a string, which holds for keys written by SetSetting.
        return _collection.Query().Select(x=>x["_id"].AsString).ToArray();
    }
}
