/*
 * OTAP status of one command on one device. It covers confirmation, retries, progress, duration,
 * success, error and revision.
 */
using System;

namespace BradaRio.Shared.Api.Models
{
    public class OtapStatusDto
    {
        public int CommandId { get; set; }

        public string MacAddress { get; set; }

        public DateTime? DateConfirmed { get; set; }

        public int? RetryCount { get; set; }

        public int ProgressPacketsReceived { get; set; }

        public int DurationMinutes { get; set; }

        public bool Succeeded { get; set; }

        public string Error { get; set; }

        public long Revision { get; set; }

        /// <summary>
        /// Lists every field except Revision.
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}: CommandId={CommandId}, MacAddress={MacAddress}, DateConfirmed={DateConfirmed}, RetryCount={RetryCount}, ProgressPacketsReceived={ProgressPacketsReceived}, DurationMinutes={DurationMinutes}, Succeeded={Succeeded}, Error={Error}";
        }
    }
}
