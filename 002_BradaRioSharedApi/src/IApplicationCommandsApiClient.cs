/*
 * Refit client that fetches application commands and reports their results back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;
using BradaRio.Shared.Api.Models;

namespace BradaRio.Shared.Api
{
    public interface IApplicationCommandsApiClient
    {
        /// <summary>
        /// Asks only for commands newer than lastCommandId, sent as query value lastCommandId.
        /// </summary>
        [Get("/bradario/private/applicationcommands/commands")]
        [Headers("Api-Version: 1")]
        Task<ApplicationCommandDto[]> GetApplicationCommands([AliasAs("lastCommandId")][Query]long lastCommandId);

        /// <summary>
        /// The results are serialized as the PUT body.
        /// </summary>
        [Put("/bradario/private/applicationcommands/results")]
        [Headers("Api-Version: 1")]
        Task SendApplicationCommandResults(IEnumerable<ApplicationCommandResultDto> results);
    }
}
