/*
 * A device event stored by EventsRepository, whose Id is overwritten on add with a unique
 * tick-based key, while Synced holds its sync state.
 */
using System;

namespace BradaRio.Shared.Database;

public class DeviceEvent : ISyncable
{
    public long Id { get; set; }
    public string? IeeeAddress { get; set; }
    public DateTimeOffset ReceiveDateUTC { get; set; }
    public long Timestamp { get; set; }
    public string? DataType { get; set; }
    public string? JsonData { get; set; }
    public SyncStatus Synced { get; set; }
}
