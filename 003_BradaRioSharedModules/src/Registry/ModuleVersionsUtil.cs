using Microsoft.Win32;
using NuGet.Versioning;

namespace BradaRio.Shared.Modules.Registry
{
    /// <summary>
    ///     Util class to retrieve what modules are installed and at what version.
    /// </summary>
    public static class ModuleVersionsUtil
    {
        /// <summary>
        ///     Module identifier for CoreService
        /// </summary>
        public const string CoreService = nameof(CoreService);

        /// <summary>
        ///     Module identifier for ManagementInterface
        /// </summary>
        public const string ManagementInterface = nameof(ManagementInterface);

        /// <summary>
        ///     Module identifier for the DraftingService
        /// </summary>
        public const string DraftingService = nameof(DraftingService);

        /// <summary>
        ///     Module identifier for the AlertExportService
        /// </summary>
        public const string AlertExportService = nameof(AlertExportService);

        /// <summary>
        ///     Module identifier for the CoordinatorService
        /// </summary>
        public const string CoordinatorService = nameof(CoordinatorService);

        /// <summary>
        ///     Module identifier for the CowDataService
        /// </summary>
        public const string CowDataService = nameof(CowDataService);

        /// <summary>
        /// Each access opens the key HKLM\SOFTWARE\BradaRio\FarmNetwork\Modules, which the caller
        /// disposes. If any level is missing, the result is null rather than an exception.
        /// </summary>
        private static RegistryKey RootKey => Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BradaRio\FarmNetwork\Modules");

        /// <summary>
        ///     Get the verion of a module
        /// </summary>
        /// <param name="moduleName">Module name</param>
        /// <returns>Version or null if not installed</returns>
        public static NuGetVersion GetVersion(string moduleName)
        {
            // A value that is missing, not a string, or not a valid version makes TryParse fail
            // and leaves version null. The module then counts as not installed.
            using var rootKey = RootKey;
            NuGetVersion.TryParse(rootKey?.GetValue(moduleName) as string, out var version);

            return version;
        }
    }
}
