using System.Net.Http.Json;
using BradaRio.Shared.Database;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using WebApiServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests;

/// <summary>
/// CoreService's own Program on a test server, against the stand-in web API on a free port, with
/// its database and registry folder in a temp folder, and stubs/ first on PATH.
/// </summary>
public sealed class CoreServiceHost : IAsyncDisposable
{
    public const string AccountNumber = "1001";
    public const string MasterUser = "master@farm.example";
    public const string PanId = "1A2B";

    private readonly string _baseAddress;
    private WebApplicationFactory<Program> _factory;

    private CoreServiceHost(WebApplication standIn, string baseAddress)
    {
        StandIn = standIn;
        _baseAddress = baseAddress;
        Environment.SetEnvironmentVariable("REGISTRY_ROOT", Path.Combine(Folder, "registry"));
        var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        if (!Environment.GetEnvironmentVariable("PATH")!.StartsWith(stubs))
        {
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        }
        Start();
    }

    public string Folder { get; } = Directory.CreateTempSubdirectory("coreservice").FullName;

    public WebApplication StandIn { get; }

    public StandInState State => StandIn.Services.GetRequiredService<StandInState>();

    public IServiceProvider Services => _factory.Services;

    public HttpClient Client { get; private set; }

    public GrpcChannel Channel { get; private set; }

    /// <summary>
    /// Starts the stand-in server, or with withServer false points CoreService at a closed port.
    /// </summary>
    public static async Task<CoreServiceHost> StartAsync(bool withServer = true)
    {
        var standIn = StandInServer.Build(["--urls", "http://127.0.0.1:0"]);
        await standIn.StartAsync();
        var baseAddress = standIn.Urls.First();
        if (!withServer)
        {
            await standIn.StopAsync();
        }
        return new CoreServiceHost(standIn, baseAddress);
    }

    /// <summary>
    /// Stops CoreService and starts it again on the same database.
    /// </summary>
    public async Task RestartAsync()
    {
        await _factory.DisposeAsync();
        Start();
    }

    public Task<HttpResponseMessage> LoginAsync(string masterUser = MasterUser) =>
        Client.PostAsJsonAsync("api/auth/login", new { masterUsername = masterUser, companyAccountNumber = AccountNumber });

    public string ModuleVersion(string module)
    {
        var path = Path.Combine(Folder, "registry/HKEY_LOCAL_MACHINE/SOFTWARE/BradaRio/FarmNetwork/Modules", module);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public void SetModuleVersion(string module, string version)
    {
        var path = Path.Combine(Folder, "registry/HKEY_LOCAL_MACHINE/SOFTWARE/BradaRio/FarmNetwork/Modules");
        Directory.CreateDirectory(path);
        File.WriteAllText(Path.Combine(path, module), version);
    }

    /// <summary>
    /// Polls until the condition holds, failing after ten seconds.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; !condition(); i++)
        {
            Assert.True(i < 100, "timed out");
            await Task.Delay(100);
        }
    }

    public async ValueTask DisposeAsync()
    {
        await _factory.DisposeAsync();
        await StandIn.DisposeAsync();
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
            // An installer that a login started may still be writing its registry value.
        }
    }

    private void Start()
    {
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
            .UseSetting("Api:BaseAddress", _baseAddress)
            .UseSetting("ConnectionStrings:CoreService", "Filename=" + Path.Combine(Folder, "core.db"))
            .UseSetting("CoreService:SoftwareUpdateCheckInterval", "01:00:00")
            .UseSetting("CoreService:SoftwareUpdateCheckIntervalAfterSuccess", "01:00:00"));
        Client = _factory.CreateClient();
        Channel = GrpcChannel.ForAddress(_factory.Server.BaseAddress, new GrpcChannelOptions { HttpHandler = _factory.Server.CreateHandler() });
    }
}
