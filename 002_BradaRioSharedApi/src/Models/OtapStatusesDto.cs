/*
 * OTAP statuses returned together with their revision.
 */
namespace BradaRio.Shared.Api.Models
{
    public class OtapStatusesDto
    {
        public OtapStatusDto[] OtapStatuses { get; set; }

        public long Revision { get; set; }
    }
}
