/*
 * Download URL for the device with the given MAC address.
 */
namespace BradaRio.Shared.Api.Models
{
    public class SoftwareUrlDto
    {
        public string MacAddress { get; set; }

        public string DownloadUrl { get; set; }
    }
}
