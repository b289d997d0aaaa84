/*
 * Integration tests that start a fresh CoreServiceHost in each test and act on it through a login,
 * a SignalR hub connection or a direct handler call. They then read the host's recorded State
 * until the expected effect appears. The device test and the first update test wait for work that
 * runs in the background after the login. The update tests then call
 * FarmNetworkUpdateHandler.HandleAsync themselves to see what a later check does once the first
 * one has finished.
 */
using System.Runtime.InteropServices;
using BradaRio.Shared.Api.Models;
using BradaRio.Shared.Database;
using BradaRio.Shared.Models;
using CoreService.Handlers;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests;

public class HostedServiceTests
{
    [Fact]
    public async Task AfterALoginThePcIsReportedAsADevice()
    {
        await using var host = await CoreServiceHost.StartAsync();
        await host.LoginAsync();

        // Devices are reported in the background after the login, so the test waits for the PanId
        // entry instead of reading State right away.
        await CoreServiceHost.Until(() => host.State.Devices.ContainsKey(CoreServiceHost.PanId));

        // Exactly one device must be listed under the PanId; a second report for the same PC would
        // fail here.
        var device = Assert.Single(host.State.Devices[CoreServiceHost.PanId].Values);
        var settings = host.Services.GetRequiredService<ISettingsRepository>();
        Assert.Equal(DeviceType.PC, device.DeviceType);
        // For a PC, the MacAddress field carries the application identifier setting, not a
        // hardware address.
        Assert.Equal(settings.GetSetting<string>("AuthenticationService:ApplicationIdentifier"), device.MacAddress);
        Assert.Equal(RuntimeInformation.OSDescription + " V" + Environment.OSVersion.Version, device.HardwareVersion);
        var installedAt = settings.GetSetting<DateTime>("UpdateDeviceHostedService:InstallationDateTime");
        // Both sides are compared in UTC with a 1 ms tolerance, so a setting stored in local time
        // or with less precision still matches.
        Assert.Equal(installedAt.ToUniversalTime(), device.CreatedAt.Value.ToUniversalTime(), TimeSpan.FromMilliseconds(1));
    }

    [Fact]
    public async Task UptimeHubSendsGrowingTicks()
    {
        await using var host = await CoreServiceHost.StartAsync();
        var server = host.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>() as TestServer;
        await using var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(server.BaseAddress, "hubs/uptime"), o =>
            {
                // Long polling uses only plain HTTP requests, which the handler from CreateHandler
                // serves in memory without a network socket.
                o.Transports = HttpTransportType.LongPolling;
                o.HttpMessageHandlerFactory = _ => server.CreateHandler();
            })
            .Build();
        var ticks = new List<TimeSpan>();
        // The callback runs on the connection's thread while the wait condition reads the list, so
        // both take the same lock.
        connection.On<Tick>("Tick", tick => { lock (ticks) ticks.Add(tick.Uptime); });
        await connection.StartAsync();

        await CoreServiceHost.Until(() => { lock (ticks) return ticks.Count >= 2; });

        // Only the first two ticks are compared, so ticks that arrive later do not change the
        // result; uptime must strictly grow between them.
        Assert.True(ticks[1] > ticks[0]);
    }

    [Fact]
    public async Task UpdateCheckReportsVersionsAndRunsTheCheckedInstaller()
    {
        await using var host = await CoreServiceHost.StartAsync();
        // The version is set before the login because the login starts the first check, which must
        // report 1.0.0.
        host.SetModuleVersion("CoreService", "1.0.0");
        await host.LoginAsync();

        // The login starts the first check: it reports 1.0.0, then installs 1.1.0.
        await CoreServiceHost.Until(() => host.ModuleVersion("CoreService") == "1.1.0");
        var record = host.State.InstalledModules.Single(m => m.ModuleId == 1);
        // The record keeps the version reported before the installer ran, so it still reads 1.0.0.
        Assert.Equal("1.0.0", record.CurrentVersion.ToString());
        Assert.Equal(["CoreService-1.1.0.sh"], host.State.Downloads);

        // A second check now reports 1.1.0, returns 1 and downloads nothing new, so the installer
        // list stays at one entry.
        var result = await host.Services.GetRequiredService<FarmNetworkUpdateHandler>().HandleAsync(CancellationToken.None);

        Assert.Equal(1, result);
        Assert.Equal("1.1.0", record.CurrentVersion.ToString());
        Assert.Single(host.State.Downloads);
    }

    [Fact]
    public async Task UpdateCheckRunsNoInstallerWhoseChecksumDiffers()
    {
        await using var host = await CoreServiceHost.StartAsync();
        host.SetModuleVersion("CoreService", "1.0.0");
        // The stored checksum for 1.1.0 no longer matches the file that is served, so the
        // downloaded installer must not run.
        host.State.ModuleVersions.Single(v => v.Version.ToString() == "1.1.0").Md5Checksum = "00";
        await host.LoginAsync();

        var result = await host.Services.GetRequiredService<FarmNetworkUpdateHandler>().HandleAsync(CancellationToken.None);

        // A result of 0 with a non-empty download list means the file was fetched but not run, so
        // the version stays at 1.0.0.
        Assert.Equal(0, result);
        Assert.NotEmpty(host.State.Downloads);
        Assert.Equal("1.0.0", host.ModuleVersion("CoreService"));
    }
}
