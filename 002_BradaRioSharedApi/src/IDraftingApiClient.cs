/*
 * Refit client for drafting. It fetches commands for selected schedules, fetches drafting data and
 * posts drafting history.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IDraftingApiClient
    {
        /// <summary>
        /// CollectionFormat.Multi repeats the key for each id, for example ids 1 and 2 give
        /// scheduleIds=1&amp;scheduleIds=2.
        /// </summary>
        [Get("/bradario/private/drafting/commands")]
        [Headers("Api-Version: 1")]
        Task<DraftingCommandDto[]> GetDraftingCommands([Query(CollectionFormat.Multi)]ICollection<long> scheduleIds);

        [Get("/bradario/private/drafting/data")]
        [Headers("Api-Version: 1")]
        Task<DraftingDataDto> GetDraftingData();

        [Post("/bradario/private/drafting/history")]
        [Headers("Api-Version: 1")]
        Task PostDraftingHistory(DraftingHistoriesDto data);
    }
}
