// Stand-in for the maker's status-server client settings (ACELibrary.Shared).
namespace ACELibrary
{
    /// <summary>Process-wide connection settings of the status server client.</summary>
    public static class Shared
    {
        /// <summary>1: the connection is a web address; 0: an SQL connection string.</summary>
        public static int UseWebServices;
        public static string WebAddress;
        public static bool UseProxy;
        public static string ProxyUsername;
        public static string ProxyPassword;
        public static string ProxyServer;
        public static string ProxyDomain;
    }
}
