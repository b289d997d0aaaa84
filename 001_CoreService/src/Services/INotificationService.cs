using CoreService.Models;
using System;

namespace CoreService.Services
{
    /// <summary>
    /// Notification service interface.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Gets the notifications observable.
        /// </summary>
        IObservable<CoreNotifyDto> Notifications { get; }

        /// <summary>
        /// Sends a new notification.
        /// </summary>
        /// <param name="message"></param>
        void SendNotification(CoreNotifyDto message);
    }
}
