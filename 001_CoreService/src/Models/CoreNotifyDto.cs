namespace CoreService.Models
{
    /// <summary>
    /// A notification that another module sends to CoreService.
    /// </summary>
    public class CoreNotifyDto
    {
        public string Source { get; set; }

        public string Type { get; set; }
    }
}
