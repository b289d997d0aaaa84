using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api;

/// <summary>
/// Sets "Authorization: Bearer &lt;access token&gt;" on every request it sends.
/// </summary>
public class AddAuthenticationHeaderOutgoingRequestHandler : DelegatingHandler
{
    private readonly IAccessTokenProvider _accessTokenProvider;

    public AddAuthenticationHeaderOutgoingRequestHandler(IAccessTokenProvider accessTokenProvider)
    {
        _accessTokenProvider = accessTokenProvider;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Asked on every send, so the provider decides when to refresh. Any Authorization header
        // already on the request is replaced.
        var (accessToken, _) = await _accessTokenProvider.GetAccessToken().ConfigureAwait(false);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
