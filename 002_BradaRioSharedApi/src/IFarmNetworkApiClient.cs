/*
 * Refit client for the farm network. It reads the available modules, the module versions and the
 * installed modules. It can also post a batch update of installed modules. The batch update is
 * untyped: both its payload and its reply are raw JSON arrays. Every call takes an optional
 * cancellation token.
 */
using BradaRio.Shared.Api.Models;
using Newtonsoft.Json.Linq;
using Refit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    /// <summary>
    ///    Farm network
    /// </summary>
    public interface IFarmNetworkApiClient
    {
        /// <summary>
        /// Returns the module list.
        /// </summary>
        [Get("/bradario/private/farmnetwork/modules")]
        [Headers("Api-Version: 1")]
        Task<IEnumerable<FarmNetworkModuleDto>> GetFarmNetworkModules(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the list of module versions.
        /// </summary>
        [Get("/bradario/private/farmnetwork/moduleversions")]
        [Headers("Api-Version: 1")]
        Task<IEnumerable<FarmNetworkModuleVersionDto>> GetFarmNetworkModuleVersions(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the list of modules that are installed.
        /// </summary>
        [Get("/bradario/private/farmnetwork/installedmodules")]
        [Headers("Api-Version: 1")]
        Task<IEnumerable<FarmNetworkInstalledModuleDto>> GetFarmNetworkInstalledModules(CancellationToken cancellationToken = default);

        /// <summary>
        /// The payload and the reply are raw JArray values, so their shape is not checked here.
        /// </summary>
        [Post("/bradario/private/farmnetwork/installedmodules/batchupdate")]
        [Headers("Api-Version: 1")]
        Task<JArray> PostBatchUpdate(JArray payload, CancellationToken cancellationToken = default);


    }
}
