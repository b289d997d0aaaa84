/*
 * One OTAP command for a device, with current and target versions and the download URL.
 */
namespace BradaRio.Shared.Api.Models
{
    public class OtapCommandDto
    {
        public int CommandId { get; set; }

        public string MacAddress { get; set; }

        public string CurrentSoftwareVersion { get; set; }

        public string TargetSoftwareVersion { get; set; }

        public string SoftwareDownloadUrl { get; set; }

        /// <summary>
        /// RetryCount is nullable and may be absent.
        /// </summary>
        public int? RetryCount { get; set; }
    }
}
