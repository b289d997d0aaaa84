/*
 * Refit client that posts an error message for a network, with panId as four hex digits.
 */
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IErrorlogApiClient
    {
        [Post("/device/errorlog")]
        [Headers("Api-Version: 1", "Content-Encoding: gzip")]
        Task LogError([AliasAs("panid")][Query(Format = "X4")] ushort panId, [Body]string message);
    }
}
