/*
 * HTTP-level tests that send requests to a fresh CoreServiceHost through its Client and check
 * status codes and response bodies. RestartAsync is used to show that the application identifier
 * and the login survive a restart. Login and token results are checked against the host's recorded
 * State. The notify test subscribes to INotificationService before posting, so the message can be
 * matched to the request.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CoreService.Models;
using CoreService.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests;

public class RestApiTests
{
    [Fact]
    public async Task RunningAnswersOk()
    {
        await using var host = await CoreServiceHost.StartAsync();

        Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync("api/running")).StatusCode);
    }

    [Fact]
    public async Task ApplicationIdentifierStaysTheSameAfterARestart()
    {
        await using var host = await CoreServiceHost.StartAsync();
        // The identifier is read once before the restart so it can be compared with the one read
        // afterwards.
        var first = await host.Client.GetFromJsonAsync<AuthApplicationIdentifierResponse>("api/auth/applicationIdentifier");

        await host.RestartAsync();
        var second = await host.Client.GetFromJsonAsync<AuthApplicationIdentifierResponse>("api/auth/applicationIdentifier");

        // The identifier must parse as a GUID as well as stay the same after the restart.
        Assert.True(Guid.TryParse(first.ApplicationIdentifier, out _));
        Assert.Equal(first.ApplicationIdentifier, second.ApplicationIdentifier);
    }

    [Fact]
    public async Task LoginIsKeptAndCanNotBeRepeated()
    {
        await using var host = await CoreServiceHost.StartAsync();
        // Before any login, reading the login gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync("api/auth/login")).StatusCode);

        var login = await (await host.LoginAsync()).Content.ReadFromJsonAsync<AuthLoginDto>();
        Assert.Equal(CoreServiceHost.MasterUser, login.MasterUsername);
        Assert.Equal(CoreServiceHost.AccountNumber, login.CompanyAccountNumber);
        // A second login while one is stored is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.LoginAsync()).StatusCode);

        await host.RestartAsync();
        // After the restart the stored login is still returned, so it survives a restart.
        var kept = await host.Client.GetFromJsonAsync<AuthLoginDto>("api/auth/login");
        Assert.Equal(CoreServiceHost.AccountNumber, kept.CompanyAccountNumber);
    }

    [Fact]
    public async Task RefusedLoginIsAProblemAndStaysLoggedOut()
    {
        await using var host = await CoreServiceHost.StartAsync();

        // Logging in as a different user is refused; the service turns this into a 500 problem
        // response and stores no account.
        var response = await host.LoginAsync("someone@else.example");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("application/problem+json", response.Content.Headers.ContentType.MediaType);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync("api/auth/login")).StatusCode);
        Assert.Empty(host.State.Accounts);
    }

    [Fact]
    public async Task TokenIsTheServersTokenWithItsUtcExpiry()
    {
        await using var host = await CoreServiceHost.StartAsync();
        // Before a login, asking for a token gives 500, not 404.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Client.GetAsync("api/auth/token")).StatusCode);
        await host.LoginAsync();

        var token = await host.Client.GetFromJsonAsync<TokenDto>("api/auth/token");
        var again = await host.Client.GetFromJsonAsync<TokenDto>("api/auth/token");

        // The host's token table maps the returned access token back to the logged-in account
        // number.
        Assert.Equal(CoreServiceHost.AccountNumber, host.State.Tokens[token.AccessToken]);
        // The expiry must be about one hour from now in UTC, within a one-minute tolerance.
        Assert.Equal(DateTime.UtcNow.AddHours(1), token.ExpiresAtUtc.ToUniversalTime(), TimeSpan.FromMinutes(1));
        // A second request returns the same access token, so the token is reused rather than
        // fetched again.
        Assert.Equal(token.AccessToken, again.AccessToken);
    }

    [Fact]
    public async Task NotifyPassesTheMessageToTheNotifications()
    {
        await using var host = await CoreServiceHost.StartAsync();
        // ToTask subscribes at once, so the subscription exists before the POST and the message
        // cannot be missed.
        var notification = host.Services.GetRequiredService<INotificationService>().Notifications.FirstAsync().ToTask();

        var response = await host.Client.PostAsJsonAsync("api/core/notify", new { source = "DraftingService", type = "Started" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The ten-second timeout makes the test fail instead of hanging if no notification
        // arrives.
        var message = await notification.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("DraftingService", message.Source);
        Assert.Equal("Started", message.Type);
    }
}
