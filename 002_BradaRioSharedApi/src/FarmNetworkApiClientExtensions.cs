/*
 * Posts a one-item batch to the farm network API, wrapping a single module's name and payload,
 * converted to a JSON object, in the array the batch call takes.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BradaRio.Shared.Api;

public static class FarmNetworkApiClientExtensions
{
    public static Task<JArray> PostBatchUpdate(this IFarmNetworkApiClient api, string moduleName, object data, CancellationToken cancellationToken = default)
    {
        return api.PostBatchUpdate(new JArray
        {
            new JObject
            {
                ["moduleName"] = moduleName,
                ["data"] = JObject.FromObject(data),
            }
        }, cancellationToken);
    }
}
