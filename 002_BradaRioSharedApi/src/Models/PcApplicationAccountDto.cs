/*
 * PC application account credentials sent to the account routes.
 */
namespace BradaRio.Shared.Api.Models
{
    public class PcApplicationAccountDto
    {
        public string MasterUser { get; set; }

        public string AccountNumber { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
