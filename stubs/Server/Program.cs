// Small working replacement of the app's server: the program entry (`dotnet run --project stubs/Server [--urls …]`).
namespace Brarito.Server
{
    public static class Program
    {
        public static void Main(string[] args) => ServerApp.Build(args, null).Run();
    }
}
