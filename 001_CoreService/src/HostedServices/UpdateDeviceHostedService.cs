/*
 * Reports this PC to a device-update endpoint once per service start, after a user has logged in.
 * StartAsync launches Run in the background with its own cancellation source, and StopAsync
 * cancels that source and waits for Run to end. Run waits for the login signal and fixes an
 * installation time through GetInstallationDateTime. It then fetches company info for its PanId,
 * reads the OS caption and version over WMI, and publishes a PostDeviceUpdateNotification,
 * retrying each failing step every five minutes. The installation time is kept in the settings
 * repository, so later runs report the same value.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Management;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using CoreService.Abstractions;
using CoreService.Commands;
using BradaRio.Shared.Api.Models;
using BradaRio.Shared.Commands;
using BradaRio.Shared.Database;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CoreService.HostedServices
{
    public class UpdateDeviceHostedService : IHostedService
    {
        private readonly ILogger<UpdateDeviceHostedService> _logger;
        private readonly ISettingsRepository _settingsRepository;
        private readonly IOptions<DatabaseOptions> _databaseOptions;
        private readonly IConfiguration _configuration;
        private readonly ScopedMediatorProxy _mediator;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Set only by StartAsync, together with _task, so StopAsync relies on StartAsync having
        /// run first.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _task;

        public UpdateDeviceHostedService(
            ILogger<UpdateDeviceHostedService> logger,
            ISettingsRepository settingsRepository,
            IOptions<DatabaseOptions> databaseOptions,
            IConfiguration configuration,
            ScopedMediatorProxy mediator,
            IAuthenticationService authenticationService)
        {
            _logger = logger;
            _settingsRepository = settingsRepository;
            _databaseOptions = databaseOptions;
            _configuration = configuration;
            _mediator = mediator;
            _authenticationService = authenticationService;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _cts = new CancellationTokenSource();
            // Run is not awaited, so host startup continues while the login wait and retries go on
            // in the background; the task is kept so StopAsync can await its end.
            _task = Run(_cts.Token);
            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _cts.Cancel();
            await _task.ConfigureAwait(false);
        }

        private DateTime GetInstallationDateTime()
        {
            // default(DateTime) marks "not yet stored"; a stored value is returned as is, so the
            // installation time is derived only once.
            var installationDateTime = _settingsRepository.GetSetting("UpdateDeviceHostedService:InstallationDateTime", default(DateTime));

            if (installationDateTime != default)
                return installationDateTime;

            // The configured option is used as the name of a connection string, and its filename
            // entry is taken as the database file path; that file's creation time stands in for
            // the installation time.
            var dbConnectionStringBuilder = new DbConnectionStringBuilder() { ConnectionString = _configuration.GetConnectionString(_databaseOptions.Value.ConnectionString) };
            var filePath = (string)dbConnectionStringBuilder["filename"];
            var fileInfo = new System.IO.FileInfo(filePath);

            if (!fileInfo.Exists)
            {
                _logger.LogWarning("Could not find database creation date, using NOW to initialize creation date");
                // A missing file still yields a value, so the setting gets stored and this
                // fallback is not repeated on later starts.
                installationDateTime = DateTime.UtcNow;
            }
            else
                installationDateTime = fileInfo.CreationTimeUtc;

            _settingsRepository.SetSetting("UpdateDeviceHostedService:InstallationDateTime", installationDateTime);

            return installationDateTime;
        }

        private async Task Run(CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Start trying to update current pc device info");

                // Read only to decide whether to log the warning; the wait below is what holds Run
                // until login.
                bool userIsLoggedIn = await _authenticationService.UserIsLoggedIn.FirstAsync();
                if (!userIsLoggedIn)
                    _logger.LogWarning("Not logged in, waiting for login signal");

                // The wait observes the cancellation token, so a stop request while logged out
                // ends it.
                await _authenticationService.UserIsLoggedIn.FirstAsync(userIsLoggedIn => userIsLoggedIn).ToTask(cancellationToken);

                _logger.LogDebug("Logged in!");

                // Computed once, before the retry loops, so every publish attempt reports the same
                // CreatedAt.
                var createdAt = GetInstallationDateTime();

                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    _logger.LogInformation("Trying to fetch company info for the panId needed for device update endpoint");

                    CompanyInfoDto companyInfo;
                    try
                    {
                        // A failure here restarts the outer loop after five minutes, so company
                        // info is fetched again; the delay observes the token, and a stop during
                        // it ends Run through the TaskCanceledException handler.
                        companyInfo = await _mediator.Send(new GetCurrentCompanyInfoRequest(), cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning("Could not fetch company info, trying again in 5 minutes");
                        await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                    var ver = string.Empty;

                    // If several instances come back, the last one wins; with none, ver stays
                    // empty. For Caption "C" and Version "10.0.19045", ver becomes "C
                    // V10.0.19045".
                    foreach (var os in searcher.Get().Cast<ManagementObject>())
                        ver = (string)os.GetPropertyValue("Caption") + " V" + (string)os.GetPropertyValue("Version");


                    _logger.LogInformation("Detected OS version " + ver);

                    bool updated = false;
                    // Retries only the publish: companyInfo and ver are reused on each attempt,
                    // while CurrentPcTime and the application identifier are read again per
                    // attempt.
                    while (!updated)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        try
                        {
                            await _mediator.Publish(new PostDeviceUpdateNotification()
                            {
                                PanId = companyInfo.PanId,
                                Data = new DeviceInfoV2RequestDto()
                                {
                                    CurrentPcTime = DateTime.UtcNow,
                                    Devices =
                                                    {
                                                        new DeviceInfoV2Dto()
                                                        {
                                                            CreatedAt = createdAt,
                                                            DeviceType = DeviceType.PC,
                                                            HardwareVersion = ver,
                                                            MacAddress = await _authenticationService.ApplicationIdentifier.FirstAsync()
                                                        }
                                                    }
                                }
                            }, cancellationToken)
                                .ConfigureAwait(false);

                            updated = true;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("Could not update current device, trying again in 5 minutes");
                            await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken).ConfigureAwait(false);
                        }
                    }

                    _logger.LogInformation("Current device updated");
                    // Leaves the outer loop after the first successful publish, so the device is
                    // reported once per service start.
                    break;
                }
            }
            catch (TaskCanceledException)
            {
                _logger.LogWarning("Task cancelled");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update device info");
            }
        }
    }
}
