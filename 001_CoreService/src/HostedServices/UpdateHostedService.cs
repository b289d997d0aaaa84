/*
 * Runs FarmNetworkUpdateHandler repeatedly while a user is logged in, pausing between passes.
 * StartAsync starts Loop in the background on a cancellation source created by the constructor.
 * StopAsync cancels that source and waits, swallowing the resulting TaskCanceledException. Between
 * passes, Loop waits for either a login-state emission or a timer whose length depends on whether
 * the handler returned a positive value.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using CoreService.Abstractions;
using CoreService.Handlers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CoreService.HostedServices
{
    public class UpdateHostedService : IHostedService
    {
        private readonly CancellationTokenSource _cts;
        private Task _task;
        private readonly IOptions<CoreServiceOptions> _options;
        private readonly IAuthenticationService _authenticationService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<UpdateHostedService> _logger;

        public UpdateHostedService(
            IOptions<CoreServiceOptions> options,
            IAuthenticationService authenticationService,
            IServiceProvider serviceProvider,
            ILogger<UpdateHostedService> logger)
        {
            _cts = new CancellationTokenSource();
            _options = options;
            _authenticationService = authenticationService;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _task = Loop(_cts.Token);
            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _cts.Cancel();
            try
            {
                await _task.ConfigureAwait(false);
            }
            catch (TaskCanceledException tce)
            {
            }
        }

        public async Task Loop(CancellationToken token)
        {
            // Publish makes one shared subscription to the login state, opened once by Connect;
            // each pass's Merge then sees only login changes emitted while that pass is waiting,
            // and these wake the loop early.
            var updateTrigger = _authenticationService.UserIsLoggedIn.Select(_ => Unit.Default).Publish();

            using var updateTriggerSubscription = updateTrigger.Connect();

            while (!token.IsCancellationRequested)
            {
                var intervalSeconds = 0;

                var userIsLoggedin = await _authenticationService.UserIsLoggedIn.FirstAsync();

                if (userIsLoggedin)
                {
                    try
                    {
                        // Resolved from the injected provider on every pass; a positive return
                        // selects the after-success interval below.
                        var updateService = _serviceProvider.GetRequiredService<FarmNetworkUpdateHandler>();
                        intervalSeconds = await updateService.HandleAsync(token).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException tce)
                    {
                        _logger.LogWarning("Updater canceled, could be updating itself");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Unhandled error in UpdateHostedService Loop");
                    }
                }

                // For example, a handler result of 30 picks
                // SoftwareUpdateCheckIntervalAfterSuccess; a result of 0, a thrown error or a
                // logged-out pass leaves intervalSeconds at 0 and picks
                // SoftwareUpdateCheckInterval.
                var updateDelayTimer = Observable.Timer(intervalSeconds > 0 ? _options.Value.SoftwareUpdateCheckIntervalAfterSuccess : _options.Value.SoftwareUpdateCheckInterval)
                    .Select(_ => Unit.Default);

                // Whichever of trigger or timer fires first ends the wait. ToTask(token) makes a
                // stop end it at once with a TaskCanceledException, which leaves Loop and is
                // absorbed by StopAsync.
                await Observable.Merge(updateTrigger, updateDelayTimer).FirstOrDefaultAsync().ToTask(token).ConfigureAwait(false);
            }
        }
    }
}
