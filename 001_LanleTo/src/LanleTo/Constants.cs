/*
 * Holds compile-time constants: an integer height, a version string, config command and parameter
 * strings, and a catalog location. VerNo and PARAM_SPV are separate literals, so editing one
 * leaves the other unchanged.
 */
namespace LanleTo
{
    /// <summary>
    /// Variabili di classe da conservare.
    /// </summary>
    public static class Constants
    {
        public const int SIPBarHeight = 26;

        public const string VerNo = "2.0";
        public const string CMD_CONFIG = "config";
        public const string PARAM_SPV = "spv=2.0";
        public const string PARAM_CONFIG = "action=config";
        public const string REPOSITORY_URL = "http://www.catalog-host.example/srvscatalog.xml";
    }
}
