using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using BradaRio.Shared.Api.Models;
using BradaRio.Shared.Commands;
using BradaRio.Shared.Modules.Services;
using CoreService.Abstractions;
using CoreService.Commands;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace CoreService.Handlers
{
    /// <summary>
    /// The software update check: reports the installed module versions to the web API, then
    /// downloads, checks and runs the installer of each module whose target version is above the
    /// installed one, or that isn't installed here.
    /// </summary>
    public class FarmNetworkUpdateHandler
    {
        private readonly ScopedMediatorProxy _mediator;
        private readonly IInstalledModulesProvider _installedModulesProvider;
        private readonly IAuthenticationService _authenticationService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<FarmNetworkUpdateHandler> _logger;

        public FarmNetworkUpdateHandler(
            ScopedMediatorProxy mediator,
            IInstalledModulesProvider installedModulesProvider,
            IAuthenticationService authenticationService,
            IHttpClientFactory httpClientFactory,
            ILogger<FarmNetworkUpdateHandler> logger)
        {
            _mediator = mediator;
            _installedModulesProvider = installedModulesProvider;
            _authenticationService = authenticationService;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// Failures of the server calls propagate; a cancelled token ends the wait for an installer.
        /// </summary>
        /// <returns>1 when the check ran and every update it started succeeded, else 0.</returns>
        public async Task<int> HandleAsync(CancellationToken cancellationToken)
        {
            // Materialized because the module list is searched once per record below.
            var modules = (await _mediator.Send(new GetFarmNetworkModulesRequest(), cancellationToken).ConfigureAwait(false)).ToList();
            // A list, because the selection below needs FindIndex and indexing.
            var installedModules = _installedModulesProvider.GetInstalledModules(modules.Select(m => m.Name)).ToList();

            // Each installed module's version is reported in NuGet's normalized form, e.g. "1.2"
            // is sent as "1.2.0", before the records and versions are read.
            await _mediator.Send(new PostBatchUpdateRequest(new JArray(installedModules.Select(m => new JObject
            {
                ["moduleName"] = m.module,
                ["data"] = JObject.FromObject(new { currentVersion = m.version.ToNormalizedString() }),
            }))), cancellationToken).ConfigureAwait(false);

            var records = await _mediator.Send(new GetFarmNetworkInstalledModulesRequest(), cancellationToken).ConfigureAwait(false);
            var versions = (await _mediator.Send(new GetFarmNetworkModuleVersionsRequest(), cancellationToken).ConfigureAwait(false)).ToList();

            // In the order the provider lists the modules; those not installed here come last.
            var updates = records
                .Where(r => r.Active)
                .Select(r => (record: r, name: modules.FirstOrDefault(m => m.Id == r.ModuleId)?.Name))
                .Select(x => (x.record, index: installedModules.FindIndex(m => m.module == x.name)))
                .Where(x => x.index < 0 || x.record.TargetVersion > installedModules[x.index].version)
                .OrderBy(x => x.index < 0 ? int.MaxValue : x.index);

            // The query runs once, here. A record whose module id matches no module gets a null
            // name and so counts as not installed. The first failure ends the check, and updates
            // already installed stay installed.
            foreach (var (record, _) in updates)
            {
                // Both the module and the exact target version must match. If one is missing, the
                // whole check ends with 0 and the later updates are not tried.
                var version = versions.FirstOrDefault(v => v.ModuleId == record.ModuleId && v.Version == record.TargetVersion);
                if (version == null)
                {
                    _logger.LogError("No version {Version} of module {ModuleId} to update to", record.TargetVersion, record.ModuleId);
                    return 0;
                }

                if (!await InstallAsync(version, cancellationToken).ConfigureAwait(false))
                {
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Gives false for a failed download, a checksum mismatch or a non-zero exit code. Other
        /// exceptions propagate, such as a file or process error, cancellation, or no login when a
        /// token is needed.
        /// </summary>
        private async Task<bool> InstallAsync(FarmNetworkModuleVersionDto version, CancellationToken cancellationToken)
        {
            byte[] installer;
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, version.DownloadUrl);
                // The named client sets no Authorization header itself, so a token is added only
                // for downloads that ask for one.
                if (version.NeedsAuthentication)
                {
                    var (accessToken, _) = await _authenticationService.GetAccessToken().ConfigureAwait(false);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }

                // The client name must match the registration in Program, which sets the proxy
                // handler.
                using var response = await _httpClientFactory.CreateClient(nameof(FarmNetworkUpdateHandler)).SendAsync(request, cancellationToken).ConfigureAwait(false);
                // A non-success status throws HttpRequestException, which is caught below.
                response.EnsureSuccessStatusCode();
                installer = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Could not download the installer {Url}", version.DownloadUrl);
                return false;
            }

            // Convert.ToHexString gives upper-case hex, so a lower-case checksum still matches.
            if (!string.Equals(Convert.ToHexString(MD5.HashData(installer)), version.Md5Checksum, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError("The installer {Url} does not match its checksum {Checksum}", version.DownloadUrl, version.Md5Checksum);
                return false;
            }

            var folder = Path.Combine(Path.GetTempPath(), "BradaRioUpdates");
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
            // The file name comes from the URL path, without the query:
            // ".../downloads/setup.exe?x=1" gives "setup.exe". An earlier file of the same name is
            // overwritten.
            var path = Path.Combine(folder, Path.GetFileName(new Uri(version.DownloadUrl).LocalPath));
            await File.WriteAllBytesAsync(path, installer, cancellationToken).ConfigureAwait(false);

            _logger.LogInformation("Starting the installer {Path}", path);
            // With shell execution the operating system opens the file by its type.
            using var process = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            // Cancelling stops only the wait. The installer process keeps running.
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);

            if (process.ExitCode != 0)
            {
                _logger.LogError("The installer {Path} exited with code {ExitCode}", path, process.ExitCode);
                return false;
            }

            return true;
        }
    }
}
