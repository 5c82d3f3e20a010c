/*
 * Lazy singleton that hands text reduction to an Italian IRedCmd, built together with the instance
 * on the first read of Instance.
 */
using valrelio.cmp;
using LanleTo.Core.Localization.Reducer;

namespace valrelio.cmp
{
    public class Reducer
    {
        private static Reducer instance;
        private IRedCmd cmd;

        private Reducer()
        {                    
            cmd = new Italian();
        }

        public static Reducer Instance
        {
            get
            {
                if (instance != null) return instance;
                else return instance = new Reducer();
            }
            private set
            {
                instance = value;
            }
        }

        public string Reduce(int level, string text)
        {
            // The int level is cast straight to ReduceLevel and passed on with the text.
            return this.cmd.Reduce((ReduceLevel)level, text);
        }
    }
}
