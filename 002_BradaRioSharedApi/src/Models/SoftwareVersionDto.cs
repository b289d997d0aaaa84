/*
 * A device's MAC address and current software version.
 */
namespace BradaRio.Shared.Api.Models
{
    public class SoftwareVersionDto
    {
        public string MacAddress { get; set; }

        public string CurrentSoftwareVersion { get; set; }
    }
}
