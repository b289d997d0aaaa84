/*
 * Refit client for getting an access token and for testing or logging in PC application account
 * credentials. The token calls post a URL-encoded form. The other two calls take the token as a
 * header.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IAuthenticationApiClient
    {
        /// <summary>
        /// This overload sends the fields of TokenRequestDto as a URL-encoded form.
        /// </summary>
        [Post("/auth/token")]
        [Headers("Api-Version: 1")]
        Task<TokenResponseDto> RequestAccessToken([Body(BodySerializationMethod.UrlEncoded)] TokenRequestDto dto);

        /// <summary>
        /// Refit builds the form from the declared type, so the company needs its own overload.
        /// </summary>
        [Post("/auth/token")]
        [Headers("Api-Version: 1")]
        Task<TokenResponseDto> RequestAccessToken([Body(BodySerializationMethod.UrlEncoded)] TokenWithCompanyRequestDto dto);

        /// <summary>
        /// accessToken goes verbatim into the Authorization header, so the caller must include any
        /// scheme prefix.
        /// </summary>
        [Put("/auth/testpcappaccount")]
        [Headers("Api-Version: 1")]
        Task TestCredentials([Header("Authorization")] string accessToken, PcApplicationAccountDto dto);

        /// <summary>
        /// Same inputs as TestCredentials, but this call returns an account DTO.
        /// </summary>
        [Put("/auth/pcappaccount")]
        [Headers("Api-Version: 1")]
        Task<PcApplicationAccountDto> LoginCredentials([Header("Authorization")] string accessToken, PcApplicationAccountDto dto);
    }
}
