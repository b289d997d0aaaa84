/*
 * Token request that also sends a company identifier.
 */
using Newtonsoft.Json;

namespace BradaRio.Shared.Api.Models
{
    public class TokenWithCompanyRequestDto : TokenRequestDto
    {
        [JsonProperty(PropertyName = "company_identifier")]
        public string CompanyIdentifier { get; set; }
    }
}
