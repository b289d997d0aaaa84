/*
 * Marks records that carry a sync state, with Unsynced as the enum's default value.
 */
namespace BradaRio.Shared.Database;

public interface ISyncable
{
    SyncStatus Synced { get; set; }
}

public enum SyncStatus
{
    Unsynced,
    Synced,
    Syncing,
}
