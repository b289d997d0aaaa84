namespace CoreService.Models
{
    /// <summary>
    /// The login of this PC: the company's master user and account number.
    /// </summary>
    public class AuthLoginDto
    {
        public string MasterUsername { get; set; }

        public string CompanyAccountNumber { get; set; }
    }
}
