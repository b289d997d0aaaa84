/*
 * Names the connection string entry that Database opens, bound from the "Database" configuration
 * section.
 */
namespace BradaRio.Shared.Database;

public class DatabaseOptions
{
    public string? ConnectionString { get; set; }
}
