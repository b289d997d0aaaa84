using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using BradaRio.Shared.Api;
using BradaRio.Shared.Api.Models;
using BradaRio.Shared.Database;
using CoreService.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace CoreService.Services
{
    /// <summary>
    /// Keeps this PC's application identifier and login in the settings, and asks the web API for
    /// access tokens with the account that the login returned.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Changing either key loses the stored identifier or login of existing installations.
        /// </summary>
        private const string ApplicationIdentifierKey = "AuthenticationService:ApplicationIdentifier";
        private const string AccountKey = "AuthenticationService:Account";

        private readonly ISettingsRepository _settingsRepository;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly BehaviorSubject<string> _applicationIdentifier;
        private readonly BehaviorSubject<bool> _userIsLoggedIn;
        private readonly BehaviorSubject<string> _masterUsername;
        private readonly BehaviorSubject<string> _companyAccountNumber;
        private readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);
        private PcApplicationAccountDto _account;
        private (string accessToken, DateTime expiresAt)? _token;

        public AuthenticationService(ISettingsRepository settingsRepository, IServiceScopeFactory serviceScopeFactory)
        {
            _settingsRepository = settingsRepository;
            _serviceScopeFactory = serviceScopeFactory;

            // Made on the first start and kept, so the identifier stays the same across restarts.
            var applicationIdentifier = settingsRepository.GetSetting<string>(ApplicationIdentifierKey);
            if (applicationIdentifier == null)
            {
                applicationIdentifier = Guid.NewGuid().ToString();
                settingsRepository.SetSetting(ApplicationIdentifierKey, applicationIdentifier);
            }
            _applicationIdentifier = new BehaviorSubject<string>(applicationIdentifier);

            // Null when no login was ever saved. The logged-in state starts from this.
            _account = settingsRepository.GetSetting<PcApplicationAccountDto>(AccountKey);
            _userIsLoggedIn = new BehaviorSubject<bool>(_account != null);
            _masterUsername = new BehaviorSubject<string>(_account?.MasterUser);
            _companyAccountNumber = new BehaviorSubject<string>(_account?.AccountNumber);
        }

        public IObservable<string> ApplicationIdentifier => _applicationIdentifier;

        public IObservable<bool> UserIsLoggedIn => _userIsLoggedIn;

        public IObservable<string> MasterUsername => _masterUsername;

        public IObservable<string> CompanyAccountNumber => _companyAccountNumber;

        /// <summary>
        /// A login that the API refuses throws and changes nothing.
        /// </summary>
        public async Task Login(string masterUsername, string companyAccountNumber)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var authenticationApiClient = scope.ServiceProvider.GetRequiredService<IAuthenticationApiClient>();

            // The application identifier goes as UserName. The returned account holds the UserName
            // and Password that later token requests use.
            var account = await authenticationApiClient.LoginCredentials(null, new PcApplicationAccountDto
            {
                MasterUser = masterUsername,
                AccountNumber = companyAccountNumber,
                UserName = _applicationIdentifier.Value
            }).ConfigureAwait(false);

            // The login is saved before observers are notified, so a subscriber that reads the
            // settings sees it.
            _settingsRepository.SetSetting(AccountKey, account);
            _account = account;
            // Clears the cached token so the next request uses the new account.
            _token = null;

            _masterUsername.OnNext(account.MasterUser);
            _companyAccountNumber.OnNext(account.AccountNumber);
            _userIsLoggedIn.OnNext(true);
        }

        public Task<(string accessToken, DateTime expiresAt)> GetAccessToken()
        {
            return GetAccessTokenForced(false);
        }

        /// <summary>
        /// The token is kept until it expires, unless a new one is forced; callers at the same time
        /// wait for one request.
        /// </summary>
        public async Task<(string accessToken, DateTime expiresAt)> GetAccessTokenForced(bool forced)
        {
            // Throws before taking the lock. The account is read once, so a concurrent Login
            // cannot mix two accounts within one request.
            var account = _account ?? throw new InvalidOperationException("Not logged in");

            await _tokenLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // A cached token is reused right up to its expiry time, with no margin. A forced
                // call always asks for a new one.
                if (!forced && _token is { } token && token.expiresAt > DateTime.UtcNow)
                {
                    return token;
                }

                using var scope = _serviceScopeFactory.CreateScope();
                var authenticationApiClient = scope.ServiceProvider.GetRequiredService<IAuthenticationApiClient>();

                var response = await authenticationApiClient.RequestAccessToken(new TokenWithCompanyRequestDto
                {
                    Username = account.UserName,
                    Password = account.Password,
                    CompanyIdentifier = account.AccountNumber
                }).ConfigureAwait(false);

                // The expiry is counted from when the response arrives: ExpiresIn 3600 gives one
                // hour after that, in UTC.
                _token = (response.AccessToken, DateTime.UtcNow.AddSeconds(response.ExpiresIn));
                return _token.Value;
            }
            finally
            {
                // Released in finally, so a failed request does not block later callers.
                _tokenLock.Release();
            }
        }
    }
}
