namespace CoreService.Models
{
    /// <summary>
    /// The identifier of this PC's application.
    /// </summary>
    public class AuthApplicationIdentifierResponse
    {
        public string ApplicationIdentifier { get; set; }
    }
}
