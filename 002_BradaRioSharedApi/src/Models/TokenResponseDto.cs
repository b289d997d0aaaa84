/*
 * Token reply: the access token and its expires_in value.
 */
using Newtonsoft.Json;

namespace BradaRio.Shared.Api.Models
{
    public class TokenResponseDto
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// ExpiresIn stays 0 if the field is missing.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }
    }
}
