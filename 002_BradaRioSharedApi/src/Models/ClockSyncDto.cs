/*
 * Ties a MAC address to an unsigned clock count and a TimeSpan offset.
 */
using System;

namespace BradaRio.Shared.Api.Models
{
    public class ClockSyncDto
    {
        public string MacAddress { get; set; }
        public uint ClockCount { get; set; }
        public TimeSpan ClockCountOffset { get; set; }

    }
}
