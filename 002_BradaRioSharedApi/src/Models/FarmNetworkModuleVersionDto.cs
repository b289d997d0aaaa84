/*
 * Describes one version of a module: its download URL, MD5 checksum, whether the download needs
 * authentication, and the version ranges of other modules it depends on. Version is read and
 * written through NugetVersionJsonConverter under Newtonsoft.Json.
 */
using BradaRio.Shared.Api.Converters;
using Newtonsoft.Json;
using NuGet.Versioning;
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class FarmNetworkModuleVersionDto
    {
        public long Id { get; set; }
        public long ModuleId { get; set; }
        /// <summary>
        /// An object of the type NuGetVersion (Microsoft.NuGet.Core)
        /// </summary>
        [JsonConverter(typeof(NugetVersionJsonConverter))]
        public NuGetVersion Version { get; set; }
        public string DownloadUrl { get; set; }
        public string Md5Checksum { get; set; }
        public bool NeedsAuthentication { get; set; }
        public IEnumerable<FarmNetworkModuleVersionDependencyDto> Dependencies { get; set; }
    }
}
