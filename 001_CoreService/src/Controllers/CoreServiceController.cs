/*
 * Exposes a POST endpoint at api/core/notify that logs the incoming message's source and type,
 * passes the message to an injected notification service, and replies 200 OK.
 */
using CoreService.Models;
using CoreService.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace CoreService.Controllers
{
    [Route("api/core")]
    [ApiController]
    public class CoreServiceController : ControllerBase
    {
        private readonly ILogger<CoreServiceController> _logger;

        public CoreServiceController(ILogger<CoreServiceController> logger)
        {
            _logger = logger;
        }

        [Route("notify")]
        [HttpPost]
        public IActionResult PostNotify([FromServices] INotificationService notificationService, CoreNotifyDto message)
        {
            _logger.LogInformation("Received notification from source " + message.Source + " with message of type " + message.Type);

            notificationService.SendNotification(message);
            // Reached only after SendNotification returns.
            return Ok();
        }
    }
}
