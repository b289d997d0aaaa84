/*
 * Broadcasts the host's elapsed uptime to every connected SignalR client once a second while the
 * host runs. StartAsync records a UTC start time and subscribes to a one-second Rx interval. Each
 * tick subtracts that start time from the current time and sends the result as a "Tick" message
 * through the hub context. StopAsync disposes the subscription to end the broadcasts, so it
 * depends on StartAsync having run first. The extension methods register the service with the host
 * and map the hub route that clients connect to.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BradaRio.Shared.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BradaRio.Shares.UptimeService
{
    public class UptimeHostedService : IHostedService
    {
        private readonly IHubContext<UptimeHub> _hubContext;
        private readonly ILogger<UptimeHostedService> _logger;

        private DateTimeOffset _startTime;
        private IDisposable _subscription;

        public UptimeHostedService(IHubContext<UptimeHub> hubContext, ILogger<UptimeHostedService> logger)
        {
            _hubContext = hubContext;

            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _startTime = DateTimeOffset.UtcNow;

            // SelectMany runs each async send as its own inner observable, so the timer keeps
            // firing every second instead of waiting for clients to receive the previous tick.
            _subscription = Observable
                .Interval(TimeSpan.FromSeconds(1))
                .SelectMany(async time =>
                {
                    // Uptime comes from the clock rather than the interval count, so a tick about
                    // 3 s after start reports roughly 00:00:03.
                    var uptime = DateTimeOffset.UtcNow - _startTime;

                    _logger.LogTrace($"Sending 'Tick' with uptime {uptime}");

                    await _hubContext.Clients.All.SendAsync("Tick", new Tick { Uptime = uptime }).ConfigureAwait(false);

                    return Unit.Default;
                }).Subscribe();

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscription.Dispose();

            return Task.CompletedTask;
        }
    }

    public static class UptimeHostedServiceExtensions
    {
        public static void MapUptimeHub(this Microsoft.AspNetCore.Routing.IEndpointRouteBuilder endpoints)
        {
            endpoints.MapHub<UptimeHub>("/hubs/uptime");
        }

        public static void AddUptimeHostedService(this Microsoft.Extensions.DependencyInjection.IServiceCollection services)
        {
            services.AddHostedService<UptimeHostedService>();
        }
    }
}
