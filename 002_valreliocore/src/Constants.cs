/*
 * Shared string constants; PARAM_SPV is built from VerNo at compile time, so it reads spv=2.0.
 */
namespace valrelio.core {
    public static class Constants {
        public const string VerNo = "2.0";
        public const string CMD_CONFIG = "config";
        public const string PARAM_SPV = "spv=" + Constants.VerNo;
        public const string PARAM_CONFIG = "config=config";
    }
}
