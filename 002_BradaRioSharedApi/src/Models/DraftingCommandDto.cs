/*
 * Names one cow by Id, optional animal number and EID, with a schedule and an optional alert
 * start.
 */
using System;

namespace BradaRio.Shared.Api.Models
{
    public class DraftingCommandDto
    {
        public long CowId { get; set; }
        public int? CowAnimalNumber { get; set; }
        public string CowEID { get; set; }
        public string ScheduleName { get; set; }
        public long ScheduleId { get; set; }
        public DateTimeOffset? AlertStart { get; set; }
    }
}
