/*
 * Contract for reading and changing the proxy settings, with an event when the current settings
 * change.
 */
using System;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IProxySettingsService
    {
        Task SetProxySettings(ProxySettings proxySettings);
        ProxySettings CurrentProxySettings { get; }
        event EventHandler OnCurrentProxySettingsChanged;
        /// <summary>
        /// A new instance starts inactive with the preset host and port 8080.
        /// </summary>
        public class ProxySettings
        {
            public ProxySettings()
            {
                IsActive = false;
                Host = "proxy.example.com";
                Port = 8080;
            }
            public bool IsActive { get; set; }
            public string Host { get; set; }
            /// <summary>
            /// As a ushort, Port is limited to 0–65535.
            /// </summary>
            public ushort Port { get; set; }
        }
    }
}
