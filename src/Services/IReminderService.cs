/*
 * Declares Start and Stop calls and a ReminderTriggered event carrying the EventItem concerned.
 */
using PelveTor.Models;
using System;

namespace PelveTor.Services
{
    public interface IReminderService
    {
        void Start();
        void Stop();
        event EventHandler<EventItem>? ReminderTriggered;
    }
}
