using System;

namespace CoreService.Models
{
    /// <summary>
    /// An access token of the web API and when it expires, in UTC.
    /// </summary>
    public class TokenDto
    {
        public string AccessToken { get; set; }

        public DateTime ExpiresAtUtc { get; set; }
    }
}
