/*
 * Stores device events in the LiteDB collection "Events", each as a document whose _id is the
 * event Id and whose Value field holds the whole serialized event. GetEventCollection deserializes
 * every Value back, and RemoveEvents deletes by Id, so events must be removed with the Id that
 * AddEvent assigned.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace BradaRio.Shared.Database;

public class EventsRepository : IEventsRepository
{
    /// <summary>
    /// Static, so Ids stay unique across all repository instances in the process, not just within
    /// one.
    /// </summary>
    private static readonly object IdLock = new();
    private static long _lastId;

    private readonly IDatabase _database;
    private readonly ILiteCollection<BsonDocument> _collection;

    public EventsRepository(IDatabase database)
    {
        _database = database;
        _collection = _database.GetCollection("Events");
    }

    /// <summary>
    /// Overwrites eventItem.Id with the current tick, or one past the last Id where the clock has
    /// not moved on since, so each event gets its own key.
    /// </summary>
    public void AddEvent(DeviceEvent eventItem)
    {
        lock (IdLock)
        {
            // Example: if two calls land in the same tick 1000, the first gets 1000 and the second
            // gets 1001.
            eventItem.Id = _lastId = Math.Max(DateTime.UtcNow.Ticks, _lastId + 1);
        }

        var entry = new BsonDocument
        {
            ["_id"] = eventItem.Id,
            ["Value"] = _database.Mapper.Serialize(eventItem)
        };

        _collection.Upsert(entry);
    }

    public void RemoveEvents(List<DeviceEvent> deviceEvents)
    {
        if (_collection != null)
        {
            foreach (var item in deviceEvents)
            {
                _collection.Delete(item.Id);
            }
        }
    }

    public List<DeviceEvent> GetEventCollection()
    {
        var result = new List<DeviceEvent>();
        if (_collection != null)
        {
            foreach (var item in _collection.FindAll())
            {
                result.Add(_database.Mapper.Deserialize<DeviceEvent>(item["Value"]));
            }
        }

        return result;
    }
}
