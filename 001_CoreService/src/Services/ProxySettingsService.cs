using System;
using System.Threading.Tasks;
using BradaRio.Shared.Api;
using BradaRio.Shared.Database;

namespace CoreService.Services
{
    /// <summary>
    /// Keeps the proxy settings in the settings repository; each new API handler applies them.
    /// </summary>
    public class ProxySettingsService : IProxySettingsService
    {
        private const string ProxySettingsKey = "ProxySettingsService:ProxySettings";

        private readonly ISettingsRepository _settingsRepository;

        public ProxySettingsService(ISettingsRepository settingsRepository)
        {
            _settingsRepository = settingsRepository;
        }

        public event EventHandler OnCurrentProxySettingsChanged;

        /// <summary>
        /// The settings as they were set: the mapper stores an empty host as null, so null reads back as empty.
        /// </summary>
        public IProxySettingsService.ProxySettings CurrentProxySettings
        {
            get
            {
                var proxySettings = _settingsRepository.GetSetting(ProxySettingsKey, new IProxySettingsService.ProxySettings());
                proxySettings.Host ??= string.Empty;
                return proxySettings;
            }
        }

        public Task SetProxySettings(IProxySettingsService.ProxySettings proxySettings)
        {
            _settingsRepository.SetSetting(ProxySettingsKey, proxySettings);
            OnCurrentProxySettingsChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }
}
