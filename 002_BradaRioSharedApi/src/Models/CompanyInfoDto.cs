/*
 * Holds an account number and name together with PanId, TxPower and a network segmentation flag.
 */
namespace BradaRio.Shared.Api.Models
{
    public class CompanyInfoDto
    {
        public string AccountNumber { get; set; }
        public string Name { get; set; }
        public string PanId { get; set; }
        public int TxPower { get; set; }
        public bool NetworkIsSegmented { get; set; }
    }
}
