/*
 * Contract for adding, listing and deleting stored device events, implemented by EventsRepository.
 */
using System.Collections.Generic;

namespace BradaRio.Shared.Database;

public interface IEventsRepository
{
    void AddEvent(DeviceEvent eventItem);
    void RemoveEvents(List<DeviceEvent> eventItem);
    List<DeviceEvent> GetEventCollection();
}
