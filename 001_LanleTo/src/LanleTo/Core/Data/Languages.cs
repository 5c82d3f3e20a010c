/*
 * Keeps a fixed registry of the supported languages, built once by the static constructor: an
 * Italian and an English instance. Each is stored both in a list that keeps that order and in a
 * dictionary keyed by its LangCode for lookup.
 */
using System.Collections.Generic;
using LanleTo.Core.Localization.Reducer;
using System.Globalization;

namespace LanleTo.Core.Data
{
    public static class Languages
    {
        #region Private static members.

        private static Dictionary<string, Language> dictlngs;
        private static List<Language> lngs;

        #endregion

        #region Private static constructor.

        static Languages()
        {
            dictlngs = new Dictionary<string, Language>();
            lngs = new List<Language>();

            Language l = new Italian();
            dictlngs[l.LangCode] = l;
            Languages.lngs.Add(l);

            l = new English();
            dictlngs[l.LangCode] = l;
            Languages.lngs.Add(l);
        }

        #endregion

        #region Public static properties.

        /// <summary>
        /// Returns the live list, so changes a caller makes are seen by every later caller but not
        /// by the dictionary lookups.
        /// </summary>
        public static List<Language> Langs
        { get { return Languages.lngs; } }

        #endregion

        #region Public static methods.

        /// <summary>
        /// Returns null for an unknown code; a null code makes Dictionary.ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static Language GetLanguage(string langCode)
        {
            if (dictlngs.ContainsKey(langCode))
                return dictlngs[langCode];
            return null;
        }

        /// <summary>
        /// Matches CultureInfo.Name exactly against the registered LangCode values and returns null
        /// when none is equal.
        /// </summary>
        public static Language GetLanguage(CultureInfo ci)
        {
            if (dictlngs.ContainsKey(ci.Name))
                return dictlngs[ci.Name];
            return null;
        }

        #endregion
    }
}
