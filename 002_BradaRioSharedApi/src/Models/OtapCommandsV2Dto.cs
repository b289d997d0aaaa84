/*
 * A batch of OTAP commands with the revision it belongs to.
 */
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class OtapCommandsV2Dto
    {
        public long Revision { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new instance has no null collection.
        /// </summary>
        public ICollection<OtapCommandDto> Commands { get; set; } = new List<OtapCommandDto>();
    }
}
