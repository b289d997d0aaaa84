namespace BradaRio.Shared.Api;

/// <summary>
/// Options of the shared API clients, bound from the "Api" configuration section.
/// </summary>
public class ApiOptions
{
    /// <summary>
    /// Absolute address of the BradaRio web API that every client calls.
    /// </summary>
    public string BaseAddress { get; set; }
}
