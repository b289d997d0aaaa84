using System;
using System.Reactive.Subjects;
using CoreService.Models;

namespace CoreService.Services
{
    /// <inheritdoc />
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// A plain Subject: only current subscribers get a message, and nothing is replayed to
        /// later ones.
        /// </summary>
        private readonly Subject<CoreNotifyDto> _notifications = new Subject<CoreNotifyDto>();

        /// <inheritdoc />
        public IObservable<CoreNotifyDto> Notifications => _notifications;

        /// <inheritdoc />
        public void SendNotification(CoreNotifyDto message)
        {
            _notifications.OnNext(message);
        }
    }
}
