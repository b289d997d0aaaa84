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

        public IProxySettingsService.ProxySettings CurrentProxySettings =>
            _settingsRepository.GetSetting(ProxySettingsKey, new IProxySettingsService.ProxySettings());

        public Task SetProxySettings(IProxySettingsService.ProxySettings proxySettings)
        {
            _settingsRepository.SetSetting(ProxySettingsKey, proxySettings);
            OnCurrentProxySettingsChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }
}
