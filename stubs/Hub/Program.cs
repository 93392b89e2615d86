// Stand-in for the game's hub server and the phones: starts what HubServer.Build puts together.
namespace HubStandIn;

internal static class Program
{
    private static void Main(string[] args) => HubServer.Build(args).Run();
}
