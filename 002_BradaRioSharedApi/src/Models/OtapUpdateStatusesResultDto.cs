/*
 * The revision returned after sending OTAP statuses.
 */
namespace BradaRio.Shared.Api.Models
{
    public class OtapUpdateStatusesResultDto
    {
        public long Revision { get; set; }
    }
}
