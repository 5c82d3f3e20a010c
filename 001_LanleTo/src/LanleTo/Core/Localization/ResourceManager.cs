using System.Globalization;
using System.Reflection;
using System.Resources;

namespace LanleTo.Core.Localization
{
    /// <summary>
    /// The program's strings, from the string tables Strings.resx (neutral) and Strings.it.resx
    /// (Italian) in CallingAssembly, in the language of Culture.
    /// </summary>
    public class ResourceManager
    {
        private static ResourceManager instance;

        private System.Resources.ResourceManager strings;
        private Assembly callingAssembly;
        private CultureInfo culture = CultureInfo.CurrentUICulture;

        private ResourceManager() { }

        public static ResourceManager Instance
        {
            get { return instance ?? (instance = new ResourceManager()); }
        }

        public Assembly CallingAssembly
        {
            get { return callingAssembly; }
            set
            {
                callingAssembly = value;
                strings = new System.Resources.ResourceManager("LanleTo.Core.Localization.Strings", value);
            }
        }

        public CultureInfo Culture
        {
            get { return culture; }
            set { culture = value; }
        }

        /// <summary>
        /// Throws where the key has no string in Culture's table or the neutral one: callers keep
        /// their English default.
        /// </summary>
        public string GetString(string key)
        {
            string s = strings.GetString(key, culture);
            if (s == null)
                throw new MissingManifestResourceException(key);
            return s;
        }
    }
}
