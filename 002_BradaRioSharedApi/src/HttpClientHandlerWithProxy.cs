/*
 * Primary HTTP handler that takes its proxy from IProxySettingsService: an active setting gives a
 * WebProxy for its host and port, otherwise no proxy is used. After the first send a changed
 * setting is only logged, because HttpClientHandler rejects property changes once it has sent a
 * request.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace BradaRio.Shared.Api;

public class HttpClientHandlerWithProxy : HttpClientHandler
{
    private bool _hasStarted;
    private bool _proxySettingsHaveChanged;
    private readonly ILogger<HttpClientHandlerWithProxy> _log;
    private readonly IProxySettingsService _proxySettingsService;

    public HttpClientHandlerWithProxy(ILogger<HttpClientHandlerWithProxy> log, IProxySettingsService proxySettingsService)
    {
        _log = log;
        _proxySettingsService = proxySettingsService;
        // The proxy is applied only here, before any request, while the handler still accepts the
        // change.
        UpdateProxy();
    }

    private void UpdateProxy()
    {
        try
        {
            IProxySettingsService.ProxySettings? proxySettings = _proxySettingsService.CurrentProxySettings;
            if (_hasStarted)
            {
                _log.LogWarning("Cannot change proxy settings, waiting for this http handler to be refreshed");
                _proxySettingsHaveChanged = true;
            }
            else if (proxySettings != null && proxySettings.IsActive)
            {
                this.Proxy = new WebProxy(proxySettings.Host, proxySettings.Port);
            }
            else
            {
                this.Proxy = null;
            }
        }
        catch (Exception e)
        {
            // Errors from the settings service are logged, not thrown, so the handler is still
            // built with its proxy left unchanged.
            _log.LogError(e, "Exception in UpdateProxy");
        }
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // From the first request on, the handler counts as started and a pending change only
        // produces a warning on each send.
        _hasStarted = true;
        if (_proxySettingsHaveChanged)
        {
            _log.LogWarning("Proxy settings cannot be changed at runtime, waiting for this http handler to be refreshed");
        }
        return base.SendAsync(request, cancellationToken);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
}
