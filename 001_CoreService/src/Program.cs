using BradaRio.Shared.Api;
using BradaRio.Shared.Commands;
using BradaRio.Shared.Database;
using BradaRio.Shared.Modules;
using BradaRio.Shares.UptimeService;
using CoreService;
using CoreService.Abstractions;
using CoreService.Handlers;
using CoreService.HostedServices;
using CoreService.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddGrpc();
builder.Services.AddSignalR();
builder.Services.AddUptimeHostedService();
builder.Services.AddMediatR(c => c.RegisterServicesFromAssemblyContaining<CoreServiceOptions>());
builder.Services.AddBradaRioSharedDatabase(builder.Configuration);
builder.Services.AddBradaRioSharedApis(builder.Configuration);
builder.Services.AddBradaRioSharedModules();

builder.Services.Configure<CoreServiceOptions>(builder.Configuration.GetSection("CoreService"));
builder.Services.AddSingleton<IAuthenticationService, AuthenticationService>();
// One instance serves both interfaces, so the shared API handlers use the tokens this service
// caches and refreshes.
builder.Services.AddSingleton<IAccessTokenProvider>(s => s.GetRequiredService<IAuthenticationService>());
builder.Services.AddSingleton<INotificationService, NotificationService>();
builder.Services.AddSingleton<IProxySettingsService, ProxySettingsService>();
builder.Services.AddSingleton<ScopedMediatorProxy>();
// A singleton, so everything it takes must also be registered as a singleton.
builder.Services.AddSingleton<FarmNetworkUpdateHandler>();
// The name must match CreateClient(nameof(FarmNetworkUpdateHandler)). Otherwise a default client
// without the proxy handler is created.
builder.Services.AddHttpClient(nameof(FarmNetworkUpdateHandler)).ConfigurePrimaryHttpMessageHandler<HttpClientHandlerWithProxy>();
builder.Services.AddHostedService<UpdateDeviceHostedService>();
builder.Services.AddHostedService<UpdateHostedService>();

var app = builder.Build();

app.MapControllers();
app.MapGrpcService<CoreService.Grpc.AuthenticationServiceImplementation>();
app.MapGrpcService<CoreService.Grpc.ProxySettingsServiceImplementation>();
app.MapGrpcService<CoreService.Grpc.StatusServiceImplementation>();
app.MapUptimeHub();

app.Run();
