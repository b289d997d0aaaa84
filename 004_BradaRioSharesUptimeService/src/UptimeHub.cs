/*
 * SignalR hub that clients connect to for uptime ticks; it only logs each new connection id, while
 * the ticks are pushed from UptimeHostedService through the hub context.
 */
using System.Threading.Tasks;
using BradaRio.Shared.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace BradaRio.Shares.UptimeService
{
    public class UptimeHub : Hub
    {
        private readonly ILogger<UptimeHub> _logger;

        public UptimeHub(ILogger<UptimeHub> logger)
        {
            _logger = logger;
        }

        public override Task OnConnectedAsync()
        {
            _logger.LogInformation("New client connected with connectionIdv" + Context.ConnectionId);

            return base.OnConnectedAsync();
        }
    }
}
