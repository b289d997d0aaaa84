/*
 * Extension overloads that adapt device API calls to simpler parameter types.
 */
using System.Threading.Tasks;
using BradaRio.Shared.Api.Models;

namespace BradaRio.Shared.Api;

public static class IDevicesApiClientExtensions
{
    public static Task<DeviceInfoV2Dto[]> GetDeviceInfoV2(this IDevicesApiClient client, ushort panId, long? updatedAfterRevision)
    {
        if (updatedAfterRevision == null)
        {
            // A null revision selects the overload without a revision argument; otherwise the
            // value is unwrapped.
            return client.GetDeviceInfoV2(panId);
        }
        else
        {
            return client.GetDeviceInfoV2(panId, (long)updatedAfterRevision);
        }
    }

    public static Task<UpdateDevicesV2CommandResult> UpdateDevicesV2(this IDevicesApiClient client, ushort panId, DeviceInfoV2RequestDto dataDto)
    {
        // The PAN id is sent as four uppercase hex digits, e.g. 4660 becomes "1234" and 10 becomes
        // "000A".
        return client.UpdateDevicesV2(panId.ToString("X4"), dataDto);
    }
}
