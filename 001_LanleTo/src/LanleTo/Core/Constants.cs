/*
 * Groups fixed string values as compile-time constants, with parameters written in key=value form.
 */
namespace LanleTo.Core
{
    public static class Constants
    {
        public const string VerNo = "2.0";

        public const string CMD_CONFIG = "config";
        /// <summary>
        /// Repeats VerNo's value as its own literal, so editing VerNo leaves this unchanged.
        /// </summary>
        public const string PARAM_SPV = "spv=2.0";
        public const string PARAM_CONFIG = "action=config";
    }
}
