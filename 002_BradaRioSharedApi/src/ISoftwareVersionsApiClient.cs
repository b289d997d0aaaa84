/*
 * Refit client that asks for software download URLs for a set of devices on one network.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface ISoftwareVersionsApiClient
    {
        /// <summary>
        /// Each MAC address repeats the key, for example macaddresses=A&amp;macaddresses=B.
        /// </summary>
        [Get("/device/devices/softwareversions")]
        [Headers("Api-Version: 1")]
        Task<SoftwareUrlDto[]> CheckNewSoftwareVersions(
            [AliasAs("panid")][Query(Format = "X4")] ushort panId,
            [AliasAs("macaddresses")][Query(CollectionFormat.Multi)] IEnumerable<string> macaddresses);
    }
}
