using System.Collections.Generic;
using NuGet.Versioning;

namespace BradaRio.Shared.Modules.Services
{
    /// <summary>
    ///     Provide information about which modules are installed
    /// </summary>
    public interface IInstalledModulesProvider
    {
        /// <summary>
        ///     Get all the modules that are installed
        /// </summary>
        /// <param name="extendKnownModulesWithThose">Expand the list of modules we look for</param>
        /// <returns>List of modules, and the version</returns>
        IEnumerable<(string module, NuGetVersion version)> GetInstalledModules(
            IEnumerable<string> extendKnownModulesWithThose = null);
    }
}
