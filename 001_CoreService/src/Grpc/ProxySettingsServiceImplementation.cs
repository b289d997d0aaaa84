/*
 * Publishes proxy settings to gRPC clients as a server stream, and applies settings that clients
 * send; both go through an injected proxy settings service. A stream first sends the current
 * settings, then listens to the service's change event and sends a fresh snapshot for each change
 * until the client cancels. Write failures abort the connection, and cancellation counts as a
 * normal end.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CoreService.Grpc;
using BradaRio.Shared.Api;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace CoreService.Grpc
{
    public class ProxySettingsServiceImplementation : ProxySettingsService.ProxySettingsServiceBase
    {
        private readonly ILogger<ProxySettingsServiceImplementation> _logger;
        private readonly IProxySettingsService _proxySettingsService;

        public ProxySettingsServiceImplementation(ILogger<ProxySettingsServiceImplementation> logger, IProxySettingsService proxySettingsService)
        {
            _logger = logger;
            _proxySettingsService = proxySettingsService;
        }

        public override async Task StreamProxySettings(Empty request, IServerStreamWriter<ProxySettingsValue> responseStream, ServerCallContext context)
        {
            try
            {
                // The initial write gives a new subscriber the current state at once instead of
                // making it wait for the next change.
                await responseStream.WriteAsync(new ProxySettingsValue
                {
                    IsActive = _proxySettingsService.CurrentProxySettings.IsActive,
                    Host = _proxySettingsService.CurrentProxySettings.Host,
                    Port = _proxySettingsService.CurrentProxySettings.Port
                }).ConfigureAwait(continueOnCapturedContext:false);

                // FromEventPattern attaches the handler on subscription and removes it on
                // disposal, so leaving the using block below detaches this call from the event.
                var onCurrentProxySettings = Observable
                    .FromEventPattern(
                        handler => { _proxySettingsService.OnCurrentProxySettingsChanged += handler; },
                        handler => { _proxySettingsService.OnCurrentProxySettingsChanged -= handler; });

                using (onCurrentProxySettings
                    .Select(_ => Observable.FromAsync(async () =>
                    {
                        // The event arguments are ignored and the settings are read again when the
                        // write runs, so each message carries the state at that moment.
                        var proxySettings = _proxySettingsService.CurrentProxySettings;
                        try
                        {
                            await responseStream.WriteAsync(new ProxySettingsValue
                            {
                                IsActive = proxySettings.IsActive, Host = proxySettings.Host, Port = proxySettings.Port
                            }).ConfigureAwait(continueOnCapturedContext:false);

                            return System.Reactive.Unit.Default;

                        } catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Exception while sending proxy settings");
                            // Rethrowing turns the failed write into an error of the sequence.
                            // That error reaches the subscriber's error handler, which aborts the
                            // HTTP connection.
                            throw;
                        }
                    }))
                    .Concat()
                    .Subscribe(_ => { }, _ => context.GetHttpContext().Abort()))
                {
                    await Task.Delay(System.Threading.Timeout.InfiniteTimeSpan, context.CancellationToken).ConfigureAwait(continueOnCapturedContext:false);
                }
            }
            catch (OperationCanceledException)
            {
                // expected exception
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and swallowed, so the method returns normally and
                // the client sees the stream end without an error status.
                _logger.LogWarning(ex, "StreamProxySettings stopped with exception");
            }

        }

        public override async Task<Empty> SetProxySettings(ProxySettingsValue request, ServerCallContext context)
        {
            try
            {
                // The port is narrowed with a cast to ushort, so outside a checked context a value
                // above 65535 wraps; for example, 70000 arrives as 4464.
                await _proxySettingsService.SetProxySettings(new IProxySettingsService.ProxySettings
                {
                    IsActive = request.IsActive, Host = request.Host, Port = (ushort) request.Port
                }).ConfigureAwait(continueOnCapturedContext:false);

                return new Empty();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Exception in SetProxySettings");
                throw;
            }
        }
    }
}
