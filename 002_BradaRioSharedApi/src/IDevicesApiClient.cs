/*
 * Refit client for the device list of one network. It uploads device info and receives a revision.
 * It reads device info, optionally limited to changes after a given revision. It also saves
 * communication state.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IDevicesApiClient
    {
        /// <summary>
        /// Version 2 of this route; the result adds a Revision to the command result.
        /// </summary>
        [Put("/device/devices/list")]
        [Headers("Api-Version: 2", "Content-Encoding: gzip")]
        Task<UpdateDevicesV2CommandResult> UpdateDevicesV2(
            [AliasAs("panid")] string panId,
            DeviceInfoV2RequestDto dataDto);

        /// <summary>
        /// Adds the query value updatedAfterRevision to limit the reply to later revisions.
        /// </summary>
        [Get("/device/devices")]
        [Headers("Api-Version: 2")]
        Task<DeviceInfoV2Dto[]> GetDeviceInfoV2(
            [AliasAs("panid")][Query(Format = "X4")] ushort panId,
            [AliasAs("updatedAfterRevision")][Query] long updatedAfterRevision);

        /// <summary>
        /// This overload leaves out the revision filter.
        /// </summary>
        [Get("/device/devices")]
        [Headers("Api-Version: 2")]
        Task<DeviceInfoV2Dto[]> GetDeviceInfoV2(
            [AliasAs("panid")][Query(Format = "X4")] ushort panId);


        /// <summary>
        /// panId is formatted as four hex digits, as in the GET calls.
        /// </summary>
        [Put("/device/devices/parents")]
        [Headers("Api-Version: 1", "Content-Encoding: gzip")]
        Task<CommandResultDto> SaveCommunicationStateInfo(
            [AliasAs("panid")][Query(Format = "X4")] ushort panId,
            CommunicationStateInfoRequestDto dataDto);
    }
}
