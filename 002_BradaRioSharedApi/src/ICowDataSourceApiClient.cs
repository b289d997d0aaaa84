/*
 * Refit client that lists cow data sources as an array.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface ICowDataSourceApiClient
    {
        [Get("/bradario/private/cowdatasources")]
        [Headers("Api-Version: 1")]
        Task<CowDataSourceDto[]> GetCowDataSources();
    }
}
