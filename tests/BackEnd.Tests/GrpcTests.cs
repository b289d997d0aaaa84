/*
 * Exercises CoreService's gRPC services over a CoreServiceHost's in-process channel, reading
 * server streams through Next, which allows ten seconds for each message. Two tests also run a
 * service implementation directly, built from the host's services, with a GatedStream and a
 * hand-made CallContext. There, one write is held open to check that values arriving meanwhile are
 * written afterwards, in order, rather than making the write throw. The other tests cover proxy
 * settings surviving a restart and being used for outgoing calls, and CoreStatus with the web API
 * server reachable and with its port closed.
 */
using System.Net;
using System.Net.Sockets;
using CoreService.Grpc;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests;

public class GrpcTests
{
    /// <summary>
    /// Returns the stream's next message. The test fails if the stream ends, and the read is
    /// cancelled if nothing arrives within ten seconds.
    /// </summary>
    private static async Task<T> Next<T>(IAsyncStreamReader<T> stream)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        Assert.True(await stream.MoveNext(timeout.Token));
        return stream.Current;
    }

    /// <summary>
    /// A response stream whose writes finish when Gate does, and that refuses a write while the
    /// one before is in progress, as gRPC's does.
    /// </summary>
    private sealed class GatedStream<T> : IServerStreamWriter<T>
    {
        /// <summary>
        /// The task of the last write; it starts completed so the first write is allowed.
        /// </summary>
        private Task _write = Task.CompletedTask;

        public Task Gate { get; set; } = Task.CompletedTask;

        public List<T> Written { get; } = new();

        public WriteOptions? WriteOptions { get; set; }

        public Task WriteAsync(T message)
        {
            // Any write made before the previous one finishes throws, so a service that doesn't
            // wait between writes fails the test.
            if (!_write.IsCompleted)
            {
                throw new InvalidOperationException("Can't write the message because the previous write is in progress.");
            }
            Written.Add(message);
            // Gate is read at the moment of writing, so changing Gate later affects only the
            // writes that follow.
            return _write = Gate;
        }
    }

    /// <summary>
    /// Only the cancellation token is used. Other members give empty values or null, and creating a
    /// propagation token throws.
    /// </summary>
    private sealed class CallContext(CancellationToken cancellationToken) : ServerCallContext
    {
        protected override string MethodCore => "";
        protected override string HostCore => "";
        protected override string PeerCore => "";
        protected override DateTime DeadlineCore => DateTime.MaxValue;
        protected override Metadata RequestHeadersCore { get; } = new();
        /// <summary>
        /// Cancelling this token ends a streaming call that was started directly.
        /// </summary>
        protected override CancellationToken CancellationTokenCore => cancellationToken;
        protected override Metadata ResponseTrailersCore { get; } = new();
        protected override Status StatusCore { get; set; }
        protected override WriteOptions? WriteOptionsCore { get; set; }
        protected override AuthContext AuthContextCore => null!;
        protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options) => throw new NotSupportedException();
        protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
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
        // Before login the streams send false, empty strings and a Guid application identifier.
        Assert.False((await Next(loggedIn.ResponseStream)).Value);
        Assert.Equal("", (await Next(masterUsername.ResponseStream)).Value);
        Assert.Equal("", (await Next(accountNumber.ResponseStream)).Value);
        Assert.True(Guid.TryParse((await Next(applicationIdentifier.ResponseStream)).Value, out _));
        // A login while the stream's first write is still in progress is written after it.
        using var stop = new CancellationTokenSource();
        var held = new TaskCompletionSource();
        // Gate is set in the initializer, so the stream's first write, the empty username, stays
        // in progress until held completes.
        var gated = new GatedStream<StringValue> { Gate = held.Task };
        // Not awaited: the call keeps streaming until stop is cancelled.
        _ = ActivatorUtilities.CreateInstance<AuthenticationServiceImplementation>(host.Services)
            .StreamMasterUsername(new Empty(), gated, new CallContext(stop.Token));

        await client.LoginAsync(new LoginRequest { MasterUsername = CoreServiceHost.MasterUser, CompanyAccountNumber = CoreServiceHost.AccountNumber });

        Assert.True((await Next(loggedIn.ResponseStream)).Value);
        Assert.Equal(CoreServiceHost.MasterUser, (await Next(masterUsername.ResponseStream)).Value);
        Assert.Equal(CoreServiceHost.AccountNumber, (await Next(accountNumber.ResponseStream)).Value);
        // Releasing the gate completes the first write; only then can the login's username be
        // written.
        held.SetResult();
        // Written[0] is the initial empty name and Written[1] the one written after login.
        await CoreServiceHost.Until(() => gated.Written.Count == 2);
        Assert.Equal(CoreServiceHost.MasterUser, gated.Written[1].Value);
        stop.Cancel();
        var token = await client.GetAccessTokenAsync(new Empty());
        Assert.True(host.State.Tokens.ContainsKey(token.AccessToken));
        // The expiry is about an hour from now, allowing a minute of slack.
        Assert.Equal(DateTime.UtcNow.AddHours(1), token.ExpiresAt.ToDateTime(), TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task ProxySettingsAreStreamedKeptAndUsedByTheApiCalls()
    {
        await using var host = await CoreServiceHost.StartAsync();
        // On port 0 the OS picks a free port; this listener plays the proxy.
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

        // The restarted service reads the kept settings back from the same database.
        await host.RestartAsync();
        using (var stream = new ProxySettingsService.ProxySettingsServiceClient(host.Channel).StreamProxySettings(new Empty()))
        {
            Assert.Equal(port, (await Next(stream.ResponseStream)).Port);
        }
        // Not awaited, because the login's request must first be accepted and answered by the
        // proxy below.
        var login = host.LoginAsync();
        using var connection = await proxy.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var requestLine = await new StreamReader(connection.GetStream()).ReadLineAsync();
        // The 401 fails the account request, and the login then answers 500.
        await connection.GetStream().WriteAsync("HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\n\r\n"u8.ToArray());

        Assert.Equal($"PUT {host.StandIn.Urls.First()}/auth/pcappaccount HTTP/1.1", requestLine);
        Assert.Equal(HttpStatusCode.InternalServerError, (await login).StatusCode);
        proxy.Stop();

        // A new client is needed because RestartAsync replaced host.Channel.
        client = new ProxySettingsService.ProxySettingsServiceClient(host.Channel);
        using (var stream = client.StreamProxySettings(new Empty()))
        {
            // Skips the current value so that the next read is the change.
            await Next(stream.ResponseStream);
            await client.SetProxySettingsAsync(new ProxySettingsValue { IsActive = false });
            var off = await Next(stream.ResponseStream);
            // Turning the proxy off also clears Host to "".
            Assert.Equal((false, ""), (off.IsActive, off.Host));
        }

        // Two changes while the first one's write is still in progress are both written, in turn.
        using var stop = new CancellationTokenSource();
        var held = new TaskCompletionSource();
        var gated = new GatedStream<ProxySettingsValue>();
        _ = ActivatorUtilities.CreateInstance<ProxySettingsServiceImplementation>(host.Services)
            .StreamProxySettings(new Empty(), gated, new CallContext(stop.Token));
        // Set after the call starts, so writes from here on return the unfinished held task.
        gated.Gate = held.Task;
        await client.SetProxySettingsAsync(new ProxySettingsValue { Host = "127.0.0.1", Port = 1 });
        await client.SetProxySettingsAsync(new ProxySettingsValue { Host = "127.0.0.1", Port = 2 });
        held.SetResult();
        // Three writes: the initial port 0, then 1 and 2.
        await CoreServiceHost.Until(() => gated.Written.Count == 3);
        Assert.Equal(new uint[] { 0, 1, 2 }, gated.Written.Select(value => value.Port));
        stop.Cancel();
    }

    [Fact]
    public async Task CoreStatusTellsWhatCanBeReached()
    {
        await using var host = await CoreServiceHost.StartAsync();
        var client = new StatusService.StatusServiceClient(host.Channel);

        var loggedOut = await client.CoreStatusAsync(new Empty());
        // Logged out, the internet and the server can be reached, but there is no user access.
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

        // Internet access is still reported true, while the closed port makes server access false.
        Assert.Equal((true, false, false), (status.InternetAccess, status.BradaRioServerAccess, status.BradaRioServerUserAccess));
    }
}
