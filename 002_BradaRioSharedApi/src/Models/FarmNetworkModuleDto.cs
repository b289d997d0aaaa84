/*
 * Minimal module record pairing a numeric Id with its Name.
 */
namespace BradaRio.Shared.Api.Models
{
    public class FarmNetworkModuleDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
