/*
 * Checks the shared API clients' HTTP requests by registering them with AddBradaRioSharedApis
 * against a RecordingServer whose BaseAddress goes into Api:BaseAddress. InitializeAsync builds
 * the container with a fixed token provider and an inert proxy service, and each test resolves its
 * clients from one scope. A test queues the replies first, makes the call, then checks the
 * recorded request: method, path and query, headers and body. Bodies are compared as JSON trees,
 * and gzip-encoded bodies are decompressed before the comparison. DisposeAsync releases the scope,
 * the provider and the server, in the reverse of the order they were made.
 */
using System.IO.Compression;
using System.Text;
using BradaRio.Shared.Api;
using BradaRio.Shared.Api.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using Xunit;

namespace BackEnd.Tests;

public sealed class ApiClientTests : IAsyncLifetime
{
    /// <summary>
    /// Always hands out "test-token", expiring at DateTime.MaxValue; the first test checks that it
    /// arrives as the Bearer header.
    /// </summary>
    private sealed class FixedTokenProvider : IAccessTokenProvider
    {
        public Task<(string accessToken, DateTime expiresAt)> GetAccessToken() => Task.FromResult(("test-token", DateTime.MaxValue));
    }

    /// <summary>
    /// Accepts new settings without doing anything and reports a default ProxySettings. Its change
    /// event drops every handler, so it never fires.
    /// </summary>
    private sealed class NoProxy : IProxySettingsService
    {
        public Task SetProxySettings(IProxySettingsService.ProxySettings proxySettings) => Task.CompletedTask;
        public IProxySettingsService.ProxySettings CurrentProxySettings { get; } = new();
        public event EventHandler OnCurrentProxySettingsChanged { add { } remove { } }
    }

    private RecordingServer _server;
    private ServiceProvider _provider;
    private IServiceScope _scope;

    public async Task InitializeAsync()
    {
        // The server starts first because its BaseAddress feeds the configuration below.
        _server = await RecordingServer.StartAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Api:BaseAddress"] = _server.BaseAddress,
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IAccessTokenProvider, FixedTokenProvider>();
        services.AddSingleton<IProxySettingsService, NoProxy>();
        services.AddBradaRioSharedApis(configuration);
        _provider = services.BuildServiceProvider();
        // All clients of one test come from this scope, so scoped registrations are shared within
        // the test.
        _scope = _provider.CreateScope();
    }

    public async Task DisposeAsync()
    {
        _scope.Dispose();
        await _provider.DisposeAsync();
        await _server.DisposeAsync();
    }

    /// <summary>
    /// GetRequiredService throws when the type isn't registered, so a missing registration fails
    /// the test.
    /// </summary>
    private T Client<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Fails unless exactly one request was recorded, so an extra call or a retry breaks the test.
    /// </summary>
    private RecordingServer.Request Single() => Assert.Single(_server.Requests);

    private static JToken Json(byte[] body) => JToken.Parse(Encoding.UTF8.GetString(body));

    /// <summary>
    /// Decompresses a gzip body and parses it. A body that isn't gzip makes GZipStream throw, which
    /// fails the assertion's caller.
    /// </summary>
    private static JToken Gunzip(byte[] body)
    {
        using var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress);
        using var plain = new MemoryStream();
        gzip.CopyTo(plain);
        return Json(plain.ToArray());
    }

    /// <summary>
    /// Builds a new request on each call with a fixed UTC time, so two calls give equal JSON. The
    /// retry test relies on this when it compares each attempt with a fresh Devices().
    /// </summary>
    private static DeviceInfoV2RequestDto Devices() => new()
    {
        CurrentPcTime = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc),
        Devices = { new DeviceInfoV2Dto { MacAddress = "00:11:22", Active = true } },
    };

    [Fact]
    public async Task A_call_reaches_the_base_address_with_accept_api_version_and_bearer_token()
    {
        // The reply must be queued before the call, because the client awaits it.
        _server.Replies.Enqueue((200, """[{"Id":1,"Name":"CoreService"}]"""));

        var modules = await Client<IFarmNetworkApiClient>().GetFarmNetworkModules();

        Assert.Equal("CoreService", Assert.Single(modules).Name);
        var request = Single();
        Assert.Equal(("GET", "/bradario/private/farmnetwork/modules"), (request.Method, request.PathAndQuery));
        Assert.Equal("application/json", request.Headers.Accept.ToString());
        // The client adds Api-Version 1 to the request itself; the test supplies no such header.
        Assert.Equal("1", request.Headers["Api-Version"].ToString());
        Assert.Equal("Bearer test-token", request.Headers.Authorization.ToString());
    }

    [Fact]
    public async Task The_token_request_posts_the_form_fields_without_a_bearer_token()
    {
        _server.Replies.Enqueue((200, """{"access_token":"abc","expires_in":60}"""));
        // "p&ss" and "farm 1" check the form encoding. ParseQueryString would split an unescaped
        // '&', so the password only reads back whole if it was percent-encoded.
        var dto = new TokenWithCompanyRequestDto { Username = "user", Password = "p&ss", CompanyIdentifier = "farm 1" };

        var token = await Client<IAuthenticationApiClient>().RequestAccessToken(dto);

        Assert.Equal(("abc", 60), (token.AccessToken, token.ExpiresIn));
        var request = Single();
        Assert.Equal(("POST", "/auth/token"), (request.Method, request.PathAndQuery));
        // Unlike the other routes, the token request carries no bearer token, even though a token
        // provider is registered.
        Assert.False(request.Headers.ContainsKey("Authorization"));
        Assert.Equal("1", request.Headers["Api-Version"].ToString());
        var form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(request.Body));
        // The pairs are sorted, so the order of the form fields doesn't matter.
        Assert.Equal(
            new[] { "company_identifier=farm 1", "grant_type=password", "password=p&ss", "username=user" },
            form.AllKeys.Select(k => $"{k}={form[k]}").Order());
    }

    [Fact]
    public async Task A_gzip_declared_body_arrives_compressed_with_the_pan_id_in_hex()
    {
        var dto = Devices();
        _server.Replies.Enqueue((200, """{"Revision":5}"""));

        // 0x0ABC is 2748; it goes into the query as four upper-case hex digits with the leading
        // zero kept, "0ABC".
        var result = await Client<IDevicesApiClient>().UpdateDevicesV2((ushort)0x0ABC, dto);

        Assert.Equal(5, result.Revision);
        var request = Single();
        Assert.Equal(("PUT", "/device/devices/list?panid=0ABC"), (request.Method, request.PathAndQuery));
        Assert.Equal("gzip", request.Headers.ContentEncoding.ToString());
        Assert.StartsWith("application/json", request.Headers.ContentType.ToString());
        Assert.True(JToken.DeepEquals(JToken.FromObject(dto), Gunzip(request.Body)));
    }

    [Fact]
    public async Task A_503_is_retried_with_the_same_compressed_body_and_the_next_answer_is_used()
    {
        // The first attempt gets a 503 and the second a 200, so Revision 6 can only come from the
        // retried request.
        _server.Replies.Enqueue((503, "null"));
        _server.Replies.Enqueue((200, """{"Revision":6}"""));

        var result = await Client<IDevicesApiClient>().UpdateDevicesV2((ushort)1, Devices());

        Assert.Equal(6, result.Revision);
        // The compression handler sits outside the retry policy: each attempt carries the body gzipped once.
        Assert.All(_server.Requests, r => Assert.True(JToken.DeepEquals(JToken.FromObject(Devices()), Gunzip(r.Body))));
        // Exactly two requests: the failed one and a single retry.
        Assert.Equal(2, _server.Requests.Count);
    }

    [Fact]
    public async Task Versions_and_version_ranges_of_the_farm_network_dtos_are_read()
    {
        // The strings are read into NuGetVersion and VersionRange; "[1.0.0, 2.0.0)" takes in 1.0.0
        // and leaves out 2.0.0.
        _server.Replies.Enqueue((200, """[{"Id":1,"ModuleId":2,"Version":"1.2.3-beta.1","Dependencies":[{"ModuleId":3,"Version":"[1.0.0, 2.0.0)"}]}]"""));
        // Replies are used in the order of the calls: the first goes to the module versions, the
        // second to the installed modules.
        _server.Replies.Enqueue((200, """[{"Id":4,"ModuleId":2,"CurrentVersion":"1.0.0","TargetVersion":null,"Data":{"DataVersion":1}}]"""));
        var api = Client<IFarmNetworkApiClient>();

        var version = Assert.Single(await api.GetFarmNetworkModuleVersions());
        var installed = Assert.Single(await api.GetFarmNetworkInstalledModules());

        Assert.Equal(NuGetVersion.Parse("1.2.3-beta.1"), version.Version);
        Assert.Equal(VersionRange.Parse("[1.0.0, 2.0.0)"), Assert.Single(version.Dependencies).Version);
        // A null TargetVersion in the JSON stays null instead of becoming a default version.
        Assert.Equal((NuGetVersion.Parse("1.0.0"), null), (installed.CurrentVersion, installed.TargetVersion));
    }

    [Fact]
    public async Task A_batch_update_sends_one_module_entry()
    {
        _server.Replies.Enqueue((200, "[]"));

        await Client<IFarmNetworkApiClient>().PostBatchUpdate("CoreService", new { DataVersion = 1, State = "ok" });

        var request = Single();
        Assert.Equal(("POST", "/bradario/private/farmnetwork/installedmodules/batchupdate"), (request.Method, request.PathAndQuery));
        // The body is a one-element array with camel-case keys moduleName and data, and the
        // anonymous object's properties are passed through unchanged.
        Assert.True(JToken.DeepEquals(
            JToken.Parse("""[{"moduleName":"CoreService","data":{"DataVersion":1,"State":"ok"}}]"""), Json(request.Body)));
    }

    /// <summary>
    /// A null revision leaves out updatedAfterRevision; 17 adds "&amp;updatedAfterRevision=17"
    /// after the panid.
    /// </summary>
    [Theory]
    [InlineData(null, "/device/devices?panid=0ABC")]
    [InlineData(17L, "/device/devices?panid=0ABC&updatedAfterRevision=17")]
    public async Task Device_info_sends_the_revision_only_when_given(long? revision, string expected)
    {
        _server.Replies.Enqueue((200, """[{"MacAddress":"00:11","Revision":18}]"""));

        var devices = await Client<IDevicesApiClient>().GetDeviceInfoV2((ushort)0x0ABC, revision);

        Assert.Equal(18, Assert.Single(devices).Revision);
        Assert.Equal(expected, Single().PathAndQuery);
    }
}
