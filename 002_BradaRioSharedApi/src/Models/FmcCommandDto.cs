/*
 * Find-my-cow command, used both for fetching commands and for sending updates.
 */
using System;

namespace BradaRio.Shared.Api.Models
{
    public class FmcCommandDto
    {
        public long CommandId { get; set; }

        public string MacAddress { get; set; }

        public DateTime? StartAt { get; set; }

        public int? Duration { get; set; }

        public DateTime? ConfirmedAt { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// base.ToString() gives the type name, and null fields print as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}: CommandId={CommandId}, MacAddress={MacAddress}, StartAt={StartAt}, Duration={Duration}, ConfirmedAt={ConfirmedAt}, Error={Error}";
        }
    }
}
