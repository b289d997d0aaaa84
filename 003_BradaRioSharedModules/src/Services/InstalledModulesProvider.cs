/*
 * Lists modules whose registry entry holds a parsable version, looking each name up through
 * GetVersion. Extra caller names are checked before the built-in list.
 */
using System.Collections.Generic;
using System.Linq;
using BradaRio.Shared.Modules.Registry;
using NuGet.Versioning;
using static BradaRio.Shared.Modules.Registry.ModuleVersionsUtil;

namespace BradaRio.Shared.Modules.Services
{
    /// <inheritdoc />
    public class InstalledModulesProvider : IInstalledModulesProvider
    {
        /// <summary>
        /// A list of modules. The order is how they are installaed
        /// </summary>
        private static string[] AllModules => new string[]
       {
            DraftingService,
            ManagementInterface,
            CoreService,
            AlertExportService,
            CoordinatorService,
            CowDataService
        };

        /// <inheritdoc />
        public IEnumerable<(string module, NuGetVersion version)> GetInstalledModules(IEnumerable<string> extendKnownModulesWithThose = null)
        {
            // With no extras only the built-in six are read; Distinct stops a repeated name being
            // read twice.
            var availableModules = extendKnownModulesWithThose?.Concat(AllModules).Distinct() ?? AllModules;

            // ToArray does all registry reads now, once, rather than on each enumeration.
            return availableModules.Select(moduleName => (moduleName, version: GetVersion(moduleName)))
                .Where(x => x.version != null)
                .ToArray();
        }
    }
}
