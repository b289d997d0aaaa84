// Stand-in for the BradaRio web API server: the entry point of
// `dotnet run --project stubs/WebApiServer`.
namespace WebApiServer
{
    /// <summary>
    /// Internal and inside a namespace, so it never clashes with another program's Program class.
    /// </summary>
    internal static class Program
    {
        public static void Main(string[] args)
        {
            StandInServer.Build(args).Run();
        }
    }
}
