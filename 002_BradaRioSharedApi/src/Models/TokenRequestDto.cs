/*
 * Form body for a password-grant token request.
 */
using Newtonsoft.Json;

namespace BradaRio.Shared.Api.Models
{
    public class TokenRequestDto
    {
        /// <summary>
        /// grant_type is get-only and always "password".
        /// </summary>
        [JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; } = "password";

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }
}
