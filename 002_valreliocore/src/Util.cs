using System;
using LanleTo.Core.Persistence;

namespace LanleTo.Core
{
    public static class Util
    {
        /// <summary>
        /// Metodo per la formattazione del numero con prefisso internazionale
        /// </summary>
        /// <param name="number">Il numero da formattare</param>
        /// <returns>Il numero da formattare con +</returns>
        public static string FormatNumber(string number)
        {
            // The prefix is added only when it is set and the number does not already start with
            // it. For prefix "+39", "333" becomes "+39333", while "+39333" stays unchanged.
            string lang_prefix = DBConfig.get("prefix");
            if (lang_prefix != null && lang_prefix.Length > 0 
                && !number.StartsWith(lang_prefix))
            {
                return lang_prefix + number;
            } 
            return number;
        }
    }
}
