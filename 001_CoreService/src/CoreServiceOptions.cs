using System;

namespace CoreService
{
    /// <summary>
    /// Options of CoreService, bound from the "CoreService" configuration section.
    /// </summary>
    public class CoreServiceOptions
    {
        public TimeSpan SoftwareUpdateCheckInterval { get; set; }

        public TimeSpan SoftwareUpdateCheckIntervalAfterSuccess { get; set; }

        /// <summary>
        /// The address pinged to tell whether the internet can be reached when the server can't.
        /// </summary>
        public string InternetAccessPingAddress { get; set; }
    }
}
