using BradaRio.Shared.Api.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;

namespace BradaRio.Shared.Api.Models
{
    /// <summary>
    /// One module as installed for a company and application, with the version it runs now and the
    /// version it should move to.
    /// </summary>
    public class FarmNetworkInstalledModuleDto
    {
        /// <summary>
        /// The Id of this installation, not of the module. ModuleId points to the module.
        /// </summary>
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long ApplicationId { get; set; }
        public long ModuleId { get; set; }
        /// <summary>
        /// An object of the type NuGetVersion (Microsoft.NuGet.Core)
        /// </summary>
        [JsonConverter(typeof(NugetVersionJsonConverter))]
        public NuGetVersion CurrentVersion { get; set; }
        /// <summary>
        /// An object of the type NuGetVersion (Microsoft.NuGet.Core)
        /// </summary>
        [JsonConverter(typeof(NugetVersionJsonConverter))]
        public NuGetVersion TargetVersion { get; set; }
        /// <summary>
        /// Free text. This code does not check it against any fixed set of values.
        /// </summary>
        public string UpdateStatus { get; set; }
        /// <summary>
        /// Kept as raw JSON so the property can hold any data version. Use DataAsDataV1 to read it
        /// typed.
        /// </summary>
        public JObject Data { get; set; }
        public bool Active { get; set; }

        /// <summary>
        /// Provides support for the V1 data object.
        /// </summary>
        [JsonIgnore]
        public FarmNetworkInstalledModuleDataV1Dto DataAsDataV1 => 
            Data.ToObject<FarmNetworkInstalledModuleDataBaseDto>().DataVersion == 1 ? 
                Data.ToObject<FarmNetworkInstalledModuleDataV1Dto>() : 
                null;
    }

    /// <summary>
    /// The core properties contained in the version data object.
    /// </summary>
    public class FarmNetworkInstalledModuleDataBaseDto
    {
        /// <summary>
        /// Lets a reader find out which shape the Data object has without knowing that shape in
        /// advance.
        /// </summary>
        public long DataVersion { get; set; }
    }
    /// <summary>
    /// This object is contained in the FarmNetworkInstalledModuleDto Data property.
    /// </summary>
    public class FarmNetworkInstalledModuleDataV1Dto : FarmNetworkInstalledModuleDataBaseDto
    {
        /// <summary>
        /// A V1 object built in code always reports DataVersion 1, even before any data is added.
        /// </summary>
        public FarmNetworkInstalledModuleDataV1Dto()
        {
            // Set here so a new V1 object carries the version number that DataAsDataV1 checks for
            // when it reads the data back.
            DataVersion = 1;
        }
    }
}
