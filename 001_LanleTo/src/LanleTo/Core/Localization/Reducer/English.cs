/*
 * Shortens English text by plain, case-sensitive substring replacement in four cumulative levels.
 * Reduce runs level1 up to the requested level in order, so each level works on the previous one's
 * output. For example, at L4 'before' becomes 'be4' in level2 and then 'b4' in level4. Convert
 * returns its input unchanged.
 */
using System;
using System.Text;

namespace LanleTo.Core.Localization.Reducer
{
    public class English : IRedCmd, IConvCmd
    {

        #region Public methods.

        /// <summary>
        /// Relies on ReduceLevel being ordered L1 &lt; L2 &lt; L3 &lt; L4; a level below L1 returns
        /// the text untouched.
        /// </summary>
        public string Reduce(ReduceLevel level, string text)
        {
            if (level >= ReduceLevel.L1)
                text = this.level1(text);
            if (level >= ReduceLevel.L2)
                text = this.level2(text);
            if (level >= ReduceLevel.L3)
                text = this.level3(text);
            if (level >= ReduceLevel.L4)
                text = this.level4(text);
            return text;
        }

        public string Convert(string text)
        {
            return text;
        }

        #endregion

        #region Private methods.

        /// <summary>
        /// Replacements match anywhere, inside longer words too. Both capitalised and lowercase
        /// spellings are listed because StringBuilder.Replace is case-sensitive.
        /// </summary>
        private string level1(string text)
        {
            System.Text.StringBuilder sb = new StringBuilder(text);

            sb.Replace("One", "1");
            sb.Replace("one", "1");

            sb.Replace("two", "2");
            sb.Replace("Two", "2");

            sb.Replace("Three", "3");
            sb.Replace("three", "3");

            sb.Replace("Four", "4");
            sb.Replace("four", "4");

            sb.Replace("five", "5");
            sb.Replace("Five", "5");

            sb.Replace("six", "6");
            sb.Replace("Six", "6");

            sb.Replace("seven", "7");
            sb.Replace("Seven", "7");

            sb.Replace("Eight", "8");
            sb.Replace("eight", "8");

            sb.Replace("Nine", "9");
            sb.Replace("nine", "9");

            sb.Replace("Ten", "10");
            sb.Replace("ten", "10");

            // Runs of spaces shrink until one is left, and four dots go before three, which
            // would otherwise leave three.
            while (sb.ToString().IndexOf("  ") >= 0)
                sb.Replace("  ", " ");
            sb.Replace("....", "..");
            sb.Replace("...", "..");

            // Runs after the space collapse, so at most one following space can remain; 'Hi,
            // there. Ok' becomes 'Hi,there.Ok'.
            sb.Replace(", ", ",");
            sb.Replace(". ", ".");
            sb.Replace("; ", ";");
            sb.Replace(": ", ":");
            sb.Replace("! ", "!");
            sb.Replace("? ", "?");

            return sb.ToString();
        }

        private string level2(string text)
        {
            System.Text.StringBuilder sb = new StringBuilder(text);

            // 'too' must go before 'to', or 'too' would come out as '2o'. Likewise 'fore' goes
            // before 'for', turning 'before' into 'be4' rather than 'be4e'.
            sb.Replace("too", "2");
            sb.Replace("Too", "2");

            sb.Replace("to", "2");
            sb.Replace("To", "2");

            sb.Replace("fore", "4");
            sb.Replace("Fore", "4");

            sb.Replace("for", "4");
            sb.Replace("For", "4");

            return sb.ToString();
        }

        private string level3(string text)
        {
            System.Text.StringBuilder sb = new StringBuilder(text);

            // 'without' is replaced before 'with' so it becomes 'w/o' instead of 'w/out'.
            sb.Replace("without", "w/o");
            sb.Replace("with", "w/");
            sb.Replace("something", "s/t");

            return sb.ToString();
        }

        private string level4(string text)
        {
            System.Text.StringBuilder sb = new StringBuilder(text);

            // Only lowercase forms are replaced at this level, so 'You' stays as it is.
            sb.Replace("be", "b");
            sb.Replace("are", "r");
            sb.Replace("you", "u");
            sb.Replace("see", "c");
            sb.Replace("why", "y");

            return sb.ToString();
        }

        #endregion
    }
}
