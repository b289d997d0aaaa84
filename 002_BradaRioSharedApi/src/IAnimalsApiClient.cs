/*
 * Refit client that reads one page of animals; page and pageSize are sent as query values.
 */
using Refit;
using System.Threading;
using System.Threading.Tasks;
using BradaRio.Shared.Api.Models;

namespace BradaRio.Shared.Api
{
    public interface IAnimalsApiClient
    {
        [Get("/bradario/private/animals")]
        [Headers("Api-Version: 1")]
        Task<AnimalsDto> GetAnimals(int page, int pageSize, CancellationToken cancellationToken = default);
    }
}
