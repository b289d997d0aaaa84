/*
 * Refit client for find-my-cow commands. It fetches new commands and sends updates back on the
 * same route.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IFindMyCowApiClient
    {
        /// <summary>
        /// Returns only the commands after lastCommandId.
        /// </summary>
        [Get("/bradario/private/fmc/commands")]
        [Headers("Api-Version: 1")]
        Task<FmcCommandDto[]> GetFindMyCowCommands([AliasAs("lastCommandId")][Query]long lastCommandId);

        /// <summary>
        /// Updates reuse FmcCommandDto, carrying ConfirmedAt and Error.
        /// </summary>
        [Put("/bradario/private/fmc/commands")]
        [Headers("Api-Version: 1")]
        Task SendFmcCommmandUpdates(IEnumerable<FmcCommandDto> commands);
    }
}
