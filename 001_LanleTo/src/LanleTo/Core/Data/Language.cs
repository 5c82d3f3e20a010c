using System.Globalization;
using LanleTo.Core.Localization.Reducer;

namespace LanleTo.Core.Data
{
    /// <summary>
    /// Subclasses must set LangCode, Name, Reducer and Converter themselves, because nothing here
    /// checks that they were set.
    /// </summary>
    public abstract class Language
    {
        private string langCode;

        /// <summary>
        /// The IETF ISO-639-1 language-code
        /// Correct for 2007, see http://www.loc.gov/standards/iso639-2
        /// </summary>
        public string LangCode
        {
            get { return langCode; }
            protected set { langCode = value; }
        }

        /// <summary>
        /// Gets the Culture info for the given language
        /// </summary>
        public CultureInfo CultureInfo
        {
            // A new CultureInfo is built on every call, so cache it if it is used often. This
            // throws if LangCode is still null or names a culture the device doesn't support.
            get { return new CultureInfo(langCode); }
        }

        private string name;

        /// <summary>
        /// Gets the name of the language, might not be localized
        /// </summary>
        public string Name
        {
            get { return name; }
            protected set { name = value; }
        }

        private IRedCmd reducer;

        /// <summary>
        /// Gets the matching reducer. Will include nessecery rules for english.
        /// </summary>
        public IRedCmd Reducer
        {
            get { return reducer; }
            protected set { reducer = value; }
        }

        /// <summary>
        /// Gets the matching converter command. Will convert from english to the language 
        /// </summary>
        public IConvCmd Converter
        {
            get { return converter; }
            protected set { converter = value; }
        }

        private IConvCmd converter;

        public override string ToString()
        {
            // Returns null if the subclass never set Name.
            return Name;
        }
    }
}
