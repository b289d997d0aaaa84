using BradaRio.Shared.Api;
using BradaRio.Shared.Api.Models;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace CoreService.Commands
{
    /// <summary>
    /// Post device update notification.
    /// </summary>
    public class PostDeviceUpdateNotification : INotification
    {
        /// <summary>
        /// Gets or sets the pan id.
        /// </summary>
        public string PanId { get; set; }

        /// <summary>
        /// Gets or sets the body data.
        /// </summary>
        public DeviceInfoV2RequestDto Data { get; set; }
    }

    /// <summary>
    /// Post device update request handler.
    /// </summary>
    public class PostDeviceUpdateRequestHandler : INotificationHandler<PostDeviceUpdateNotification>
    {
        /// <summary>
        /// As a notification, this may run alongside other handlers for the same message, and its
        /// call returns no result to the publisher.
        /// </summary>
        private readonly IDevicesApiClient _devicesApiClient;

        /// <summary>
        /// Initializes a new instance of the PostDeviceUpdateRequestHandler class.
        /// </summary>
        /// <param name="devicesApiClient"></param>
        public PostDeviceUpdateRequestHandler(IDevicesApiClient devicesApiClient)
        {
            _devicesApiClient = devicesApiClient;
        }

        /// <summary>
        /// Post device update request handle.
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task Handle(PostDeviceUpdateNotification notification, CancellationToken cancellationToken)
        {
            // The cancellation token is not passed on, so a cancelled publish still waits for this
            // call to finish. The pan id and data are forwarded as they stand, null included.
            await _devicesApiClient.UpdateDevicesV2(notification.PanId, notification.Data).ConfigureAwait(false);
        }
    }
}
