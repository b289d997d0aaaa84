/*
 * Bundles the PC's current time with the DeviceParents array of communication state entries.
 */
using System;

namespace BradaRio.Shared.Api.Models
{
    public class CommunicationStateInfoRequestDto
    {
        public DateTime CurrentPcTime { get; set; }
        public CommunicationStateInfoDto[] DeviceParents { get; set; }
    }
}
