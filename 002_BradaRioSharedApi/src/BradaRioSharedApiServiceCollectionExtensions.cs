using System;
using System.Net.Http;
using System.Threading;
using BradaRio.Shared.Api.Models;
using BradaRio.Shared.Api.RefitInternalGenerated;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Refit;

namespace BradaRio.Shared.Api;

/// <summary>
/// Registers the shared API clients; every client shares one options section, handler set and retry
/// policy.
/// </summary>
public static class BradaRioSharedApiServiceCollectionExtensions
{
    public static void AddBradaRioSharedApis(this IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        // Binds the "Api" configuration section; BaseAddress from it is read later when each
        // client is created, not here.
        services.Configure<ApiOptions>(configuration.GetSection("Api"));
        PrivateAddBradaRioSharedApis(services);
    }

    /// <summary>
    /// Same registration as the configuration overload, but options come from code instead of a
    /// configuration section.
    /// </summary>
    public static void AddBradaRioSharedApis(this IServiceCollection services, Action<ApiOptions> configureOptions)
    {
        services.Configure(configureOptions);
        PrivateAddBradaRioSharedApis(services);
    }

    /// <summary>
    /// Handlers are transient because the client factory builds a fresh chain each time a handler
    /// lifetime expires.
    /// </summary>
    private static void PrivateAddBradaRioSharedApis(this IServiceCollection services)
    {
        // handlers
        services.AddTransient<AddAuthenticationHeaderOutgoingRequestHandler>();
        services.AddTransient<AddCompressionRequestHandler>();
        services.AddTransient<HttpClientHandlerWithProxy>();

        // http clients
        services.AddBradaRioHttpClient<IAlertsApiClient>();
        services.AddBradaRioHttpClient<IAnimalsApiClient>();
        services.AddBradaRioHttpClient<IApplicationCommandsApiClient>();
        // The authentication client is registered without the auth header handler, since it is the
        // one that requests tokens.
        services.AddBradaRioHttpClient<IAuthenticationApiClient>(withAuthentication: false);
        services.AddBradaRioHttpClient<IClockSyncsApiClient>();
        services.AddBradaRioHttpClient<ICompanyInfoApiClient>();
        services.AddBradaRioHttpClient<ICowDataSourceApiClient>();
        services.AddBradaRioHttpClient<IDataFileApiClient>();
        services.AddBradaRioHttpClient<IDevicesApiClient>();
        services.AddBradaRioHttpClient<IDraftingApiClient>();
        services.AddBradaRioHttpClient<IErrorlogApiClient>();
        services.AddBradaRioHttpClient<IFarmNetworkApiClient>();
        services.AddBradaRioHttpClient<IFindMyCowApiClient>();
        services.AddBradaRioHttpClient<IOtapApiClient>();
        services.AddBradaRioHttpClient<ISoftwareVersionsApiClient>();
    }

    /// <summary>
    /// Handler order matters: auth and compression run outside the retry policy, so each retry
    /// passes through them again on its way to the proxy-aware primary handler.
    /// </summary>
    private static void AddBradaRioHttpClient<TClient>(this IServiceCollection services, bool withAuthentication = true)
        where TClient: class
    {
        IHttpClientBuilder clientBuilder = services
            .AddHttpClient<TClient>((s, c) =>
                {
                    c.DefaultRequestHeaders.Add("Accept", "application/json");
                    // BaseAddress is parsed on every client creation; a missing or relative value
                    // throws UriFormatException or ArgumentNullException here, not at startup.
                    c.BaseAddress = new Uri(s.GetRequiredService<Microsoft.Extensions.Options.IOptions<ApiOptions>>().Value.BaseAddress);
                    // This 30 second timeout covers the whole call including retries, because the
                    // retry policy sits inside HttpClient.
                    c.Timeout = TimeSpan.FromSeconds(30);
                })
            .SetHandlerLifetime(TimeSpan.FromSeconds(10));
        if (withAuthentication)
        {
            clientBuilder.AddHttpMessageHandler<AddAuthenticationHeaderOutgoingRequestHandler>();
        }
        clientBuilder.AddHttpMessageHandler<AddCompressionRequestHandler>();
        // Retries live in the handler chain, so every typed client gets the same policy with no
        // code at call sites.
        clientBuilder.AddPolicyHandler((s, _) => GetRetryPolicy(s));
        clientBuilder.ConfigurePrimaryHttpMessageHandler<HttpClientHandlerWithProxy>();
        // Refit clients are created per scope over a factory-made HttpClient instead of the
        // default typed-client registration.
        clientBuilder.AddScopedTypedClient(c =>
        {
            RefitSettings refitSettings = new()
            {
                ContentSerializer = new NewtonsoftJsonContentSerializerWithTimeout(timeout: TimeSpan.FromSeconds(30))
            };
            return RestService.For<TClient>(c, refitSettings);
        });
    }

    /// <summary>
    /// Registers a scoped service for the given type, which will use factory to construct an instance of the
    /// implementation when injected into constructors.
    /// This takes ownership of the HttpClient instance, so we don't dispose the client and instead let the Http
    /// Client Factory handle that. This is required, otherwise obtaining a client from the factory becomes
    /// meaningless - you may as well just use new MyApiClient(new HttpClient()) directly.
    /// A second factory argument is provided to allow the user to define how to create the instance of type
    /// TClient, allowing you to register scoped type clients that require injection and configuration via
    /// other context.
    /// </summary>
    /// <typeparam name="TClient">The type to register into the builder.</typeparam>
    /// <param name="builder">The <see cref="IHttpClientBuilder"/> to construct instances from.</param>
    /// <param name="factory">A factory method to allow constructing customized instances.</param>
    public static IHttpClientBuilder AddScopedTypedClient<TClient>(
        this IHttpClientBuilder builder, Func<HttpClient, TClient> factory)
        where TClient : class
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder));
        if (factory == null) throw new ArgumentNullException(nameof(factory));

        builder.Services.AddScoped(s =>
        {
            // Passing builder.Name takes the named configuration from AddHttpClient, so the
            // handlers above are applied.
            HttpClient client = s.GetRequiredService<IHttpClientFactory>().CreateClient(builder.Name);
            return factory(client);
        });

        return builder;
    }

    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(IServiceProvider serviceProvider)
    {
        // Jittered waits with a median of about 1 second, then growing, for 3 retries; at most 4
        // attempts per call.
        var delayForNextTry = Polly.Contrib.WaitAndRetry.Backoff.DecorrelatedJitterBackoffV2(
            medianFirstRetryDelay: TimeSpan.FromSeconds(1),
            retryCount: 3);
        // HandleTransientHttpError covers HttpRequestException, 5xx and 408 responses only.
        return Polly.Extensions.Http.HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(sleepDurations: delayForNextTry,
                onRetry: (result, timespan, retryCount, context) =>
                {
                    // The logger is resolved on each retry from the provider captured when the
                    // policy was built.
                    var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>().CreateLogger("Polly");
                    // Result is null when the attempt threw, so only the exception, if any, can be
                    // logged.
                    if (result.Result is null)
                    {
                        if (result.Exception != null)
                        {
                            logger.LogWarning($"Retrying request that failed for the {retryCount}th time with exception \"{result.Exception.Message}\" which failed in {timespan}");
                        }
                        else
                        {
                            logger.LogWarning($"Retrying request that failed for the {retryCount}th time in {timespan}");
                        }
                    }
                    else
                    {
                        logger.LogWarning($"Retrying request {result.Result.RequestMessage.RequestUri} that failed for the {retryCount}th time in {timespan}");
                    }
                });
    }
}
