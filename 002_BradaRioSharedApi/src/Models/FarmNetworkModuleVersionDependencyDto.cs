using BradaRio.Shared.Api.Converters;
using Newtonsoft.Json;
using NuGet.Versioning;

namespace BradaRio.Shared.Api.Models
{
    /// <summary>
    /// Says which versions of another module a release depends on.
    /// </summary>
    public class FarmNetworkModuleVersionDependencyDto
    {
        /// <summary>
        /// Refers to FarmNetworkModuleDto.Id, not to a version Id.
        /// </summary>
        public long ModuleId { get; set; }
        /// <summary>
        /// This is a NuGet object of Microsoft.NuGet.Core version 4.9.4
        /// See https://nugettools.azurewebsites.net/nugettools/VersionRangeCreate.html for creating such Version Ranges outside of Visual Studio
        /// </summary>
        [JsonConverter(typeof(VersionRangeJsonConverter))]
        public VersionRange Version { get; set; }
    }
}
