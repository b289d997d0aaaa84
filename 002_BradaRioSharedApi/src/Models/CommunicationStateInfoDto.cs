using System;

namespace BradaRio.Shared.Api.Models
{
    /// <summary>
    /// This defines communication information to an individual device (not to be confused with devices that are the parents of this device).
    /// </summary>
    public class CommunicationStateInfoDto
    {
        public string MacAddress { get; set; }
        /// <summary>
        /// The MAC address of the parent that this device was last heard through.
        /// </summary>
        public string ParentMacAddress { get; set; }
        /// <summary>
        /// The time this device last spoke, taken from the PC clock.
        /// </summary>
        public DateTime LastCommunicationTime { get; set; }
    }
}
