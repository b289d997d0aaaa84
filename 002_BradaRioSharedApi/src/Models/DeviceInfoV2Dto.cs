using System;
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    /// <summary>
    /// A device record. The same shape is used both for sending and for receiving, and some fields
    /// are only filled when receiving.
    /// </summary>
    public class DeviceInfoV2Dto
    {
        /// <summary>
        /// This is a constrained list of device types.
        /// This list is defined in code and will inly members that are recoginized by the system.
        /// Don't pass in data for types of devices that the system doesn't know about.
        /// </summary>
        public DeviceType DeviceType { get; set; }
        /// <summary>
        /// Used as the device key. Other records point to it through their ParentMacAddress.
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// May be null for legacy messages. Supported by fw_version >= 300 and al_version >= 500
        /// Expected format like "307_307", but no limitation right now
        /// </summary>
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// May be null for legacy messages. Expected format like "320_012", but no limitation right now
        /// </summary>
        public string HardwareVersion { get; set; }
        /// <summary>
        /// In May be null for legacy messages. Expected to contain only Parent Mac Address for now
        /// Supported by fw_version >= 307 and al_version >= 506
        /// </summary>
        public string NetworkAddress { get; set; }
        /// <summary>
        /// A device may not have last communication time
        /// </summary>
        public DateTime? LastChangedTime { get; set; }
        /// <summary>
        /// A flag to indicate if a device is Active, basically a device is not Active when its account number \
        /// does not match it's parents account Number
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Not used for requests, only used when sending data back to client app
        /// </summary>
        public long? Revision { get; set; }
        /// <summary>
        /// Not used for requests, only used when sending data back to client app
        /// </summary>
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>
    /// Body of UpdateDevicesV2. Its panId there is a string, while GetDeviceInfoV2 uses a ushort.
    /// </summary>
    public class DeviceInfoV2RequestDto
    {
        /// <summary>
        /// The set compares devices by reference, because the class does not override Equals. Two
        /// entries with the same MacAddress both stay in the set.
        /// </summary>
        public ICollection<DeviceInfoV2Dto> Devices { get; set; } = new HashSet<DeviceInfoV2Dto>();
        /// <summary>
        /// Sent with the request so the server can compare the farm PC clock with its own.
        /// </summary>
        public DateTime CurrentPcTime { get; set; }
    }
}
