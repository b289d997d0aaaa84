using System;
using System.Threading.Tasks;
using BradaRio.Shared.Api;

namespace CoreService.Abstractions
{
    /// <summary>
    /// The login of this PC to the web API and its access tokens. Each observable gives the
    /// current value at once, then every change.
    /// </summary>
    public interface IAuthenticationService : IAccessTokenProvider
    {
        IObservable<string> ApplicationIdentifier { get; }

        IObservable<bool> UserIsLoggedIn { get; }

        IObservable<string> MasterUsername { get; }

        IObservable<string> CompanyAccountNumber { get; }

        Task Login(string masterUsername, string companyAccountNumber);

        /// <summary>
        /// Like GetAccessToken, but asks the server anew when forced.
        /// </summary>
        Task<(string accessToken, DateTime expiresAt)> GetAccessTokenForced(bool forced);
    }
}
