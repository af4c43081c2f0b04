// Stand-in for the host's part in starting a plug-in: filled by the host stand-in issue.
namespace PluginHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
