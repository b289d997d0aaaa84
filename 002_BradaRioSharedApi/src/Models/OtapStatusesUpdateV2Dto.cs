/*
 * OTAP statuses sent with the PC's current time and a revision.
 */
using System;
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class OtapStatusesUpdateV2Dto
    {
        public DateTime CurrentPcTime { get; set; }
        public long Revision { get; set; }
        public IList<OtapStatusDto> OtapStatuses { get; set; }
    }
}
