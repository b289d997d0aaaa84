using System;

namespace BradaRio.Shared.Models
{
    /// <summary>
    /// The message that the uptime hub sends as "Tick" every second.
    /// </summary>
    public class Tick
    {
        public TimeSpan Uptime { get; set; }
    }
}
