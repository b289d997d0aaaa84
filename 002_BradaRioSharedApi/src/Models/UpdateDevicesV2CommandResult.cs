/*
 * The base command result plus the revision returned by UpdateDevicesV2.
 */
namespace BradaRio.Shared.Api.Models
{
    public class UpdateDevicesV2CommandResult : CommandResult
    {
        public long Revision { get; set; }
    }
}
