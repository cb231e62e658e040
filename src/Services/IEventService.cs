/*
 * Declares the event store contract. It covers async loading, creating, updating and deleting of
 * EventItem records and a synchronous Events list with active and expired subsets. It also gives a
 * CountdownInfo per event and an EventsChanged event carrying the list.
 */
using PelveTor.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PelveTor.Services
{
    public interface IEventService
    {
        event EventHandler<List<EventItem>>? EventsChanged;
        Task LoadEventsAsync();
        Task<EventItem> CreateEventAsync(EventItem eventItem);
        Task<bool> UpdateEventAsync(EventItem eventItem);
        Task<bool> DeleteEventAsync(string eventId);
        List<EventItem> Events { get; }
        List<EventItem> GetActiveEvents();
        List<EventItem> GetExpiredEvents();
        CountdownInfo GetCountdown(EventItem eventItem);
    }
}
