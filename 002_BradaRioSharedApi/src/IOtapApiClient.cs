/*
 * Refit client for OTAP, version 2. It fetches commands after an id and statuses after a revision.
 * It sends status updates and gets back a new revision.
 */
using BradaRio.Shared.Api.Models;
using Newtonsoft.Json.Linq;
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IOtapApiClient
    {
        /// <summary>
        /// lastCommandId is an int here, matching OtapCommandDto.CommandId.
        /// </summary>
        [Get("/bradario/private/otap/commands")]
        [Headers("Api-Version: 2")]
        Task<OtapCommandsV2Dto> GetOtapCommands([AliasAs("lastCommandId")][Query] int lastCommandId);

        /// <summary>
        /// The query key is revision.
        /// </summary>
        [Get("/bradario/private/otap/statuses")]
        [Headers("Api-Version: 2")]
        Task<OtapStatusesDto> GetOtapStatusesAfterRevision([AliasAs("revision")][Query]long lastOtapRevision);

        /// <summary>
        /// The reply carries the revision after the update.
        /// </summary>
        [Put("/bradario/private/otap/statuses")]
        [Headers("Api-Version: 2")]
        Task<OtapUpdateStatusesResultDto> SendOtapStatuses(OtapStatusesUpdateV2Dto dto);
    }
}
