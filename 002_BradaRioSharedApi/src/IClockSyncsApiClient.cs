/*
 * Refit client that sends clock sync records for one network.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IClockSyncsApiClient
    {
        /// <summary>
        /// Format X4 writes panId as four hex digits, for example 171 becomes "00AB".
        /// </summary>
        [Put("/device/devices/clocksyncs?")]
        [Headers("Api-Version: 1", "Content-Encoding: gzip")]
        Task<CommandResultDto> SynchronizeClocks([AliasAs("panid")][Query(Format = "X4")] ushort panId, IEnumerable<ClockSyncDto> clockSyncs);
    }
}
