using System.Net;
using System.Net.Sockets;
using CoreService.Grpc;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace BackEnd.Tests;

public class GrpcTests
{
    private static async Task<T> Next<T>(IAsyncStreamReader<T> stream)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        Assert.True(await stream.MoveNext(timeout.Token));
        return stream.Current;
    }

    [Fact]
    public async Task LoginAndTokenAreStreamedAndServed()
    {
        await using var host = await CoreServiceHost.StartAsync();
        var client = new AuthenticationService.AuthenticationServiceClient(host.Channel);
        using var loggedIn = client.StreamUserIsLoggedIn(new Empty());
        using var masterUsername = client.StreamMasterUsername(new Empty());
        using var accountNumber = client.StreamCompanyAccountNumber(new Empty());
        using var applicationIdentifier = client.StreamApplicationIdentifier(new Empty());
        Assert.False((await Next(loggedIn.ResponseStream)).Value);
        Assert.Equal("", (await Next(masterUsername.ResponseStream)).Value);
        Assert.Equal("", (await Next(accountNumber.ResponseStream)).Value);
        Assert.True(Guid.TryParse((await Next(applicationIdentifier.ResponseStream)).Value, out _));

        await client.LoginAsync(new LoginRequest { MasterUsername = CoreServiceHost.MasterUser, CompanyAccountNumber = CoreServiceHost.AccountNumber });

        Assert.True((await Next(loggedIn.ResponseStream)).Value);
        Assert.Equal(CoreServiceHost.MasterUser, (await Next(masterUsername.ResponseStream)).Value);
        Assert.Equal(CoreServiceHost.AccountNumber, (await Next(accountNumber.ResponseStream)).Value);
        var token = await client.GetAccessTokenAsync(new Empty());
        Assert.True(host.State.Tokens.ContainsKey(token.AccessToken));
        Assert.Equal(DateTime.UtcNow.AddHours(1), token.ExpiresAt.ToDateTime(), TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task ProxySettingsAreStreamedKeptAndUsedByTheApiCalls()
    {
        await using var host = await CoreServiceHost.StartAsync();
        var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        var port = (uint)((IPEndPoint)proxy.LocalEndpoint).Port;
        var client = new ProxySettingsService.ProxySettingsServiceClient(host.Channel);
        using (var stream = client.StreamProxySettings(new Empty()))
        {
            Assert.False((await Next(stream.ResponseStream)).IsActive);
            await client.SetProxySettingsAsync(new ProxySettingsValue { IsActive = true, Host = "127.0.0.1", Port = port });
            var changed = await Next(stream.ResponseStream);
            Assert.True(changed.IsActive);
            Assert.Equal(port, changed.Port);
        }

        await host.RestartAsync();
        using (var stream = new ProxySettingsService.ProxySettingsServiceClient(host.Channel).StreamProxySettings(new Empty()))
        {
            Assert.Equal(port, (await Next(stream.ResponseStream)).Port);
        }
        var login = host.LoginAsync();
        using var connection = await proxy.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var requestLine = await new StreamReader(connection.GetStream()).ReadLineAsync();
        await connection.GetStream().WriteAsync("HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\n\r\n"u8.ToArray());

        Assert.Equal($"PUT {host.StandIn.Urls.First()}/auth/pcappaccount HTTP/1.1", requestLine);
        Assert.Equal(HttpStatusCode.InternalServerError, (await login).StatusCode);
        proxy.Stop();

        client = new ProxySettingsService.ProxySettingsServiceClient(host.Channel);
        using (var stream = client.StreamProxySettings(new Empty()))
        {
            await Next(stream.ResponseStream);
            await client.SetProxySettingsAsync(new ProxySettingsValue { IsActive = false });
            var off = await Next(stream.ResponseStream);
            Assert.Equal((false, ""), (off.IsActive, off.Host));
        }
    }

    [Fact]
    public async Task CoreStatusTellsWhatCanBeReached()
    {
        await using var host = await CoreServiceHost.StartAsync();
        var client = new StatusService.StatusServiceClient(host.Channel);

        var loggedOut = await client.CoreStatusAsync(new Empty());
        Assert.Equal((true, true, false), (loggedOut.InternetAccess, loggedOut.BradaRioServerAccess, loggedOut.BradaRioServerUserAccess));

        await host.LoginAsync();
        var loggedIn = await client.CoreStatusAsync(new Empty());
        Assert.Equal((true, true, true), (loggedIn.InternetAccess, loggedIn.BradaRioServerAccess, loggedIn.BradaRioServerUserAccess));
    }

    [Fact]
    public async Task CoreStatusPingsWhenTheServerIsDown()
    {
        await using var host = await CoreServiceHost.StartAsync(withServer: false);

        var status = await new StatusService.StatusServiceClient(host.Channel).CoreStatusAsync(new Empty());

        Assert.Equal((true, false, false), (status.InternetAccess, status.BradaRioServerAccess, status.BradaRioServerUserAccess));
    }
}
