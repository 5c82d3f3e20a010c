/*
 * Lazily created singleton that passes text reduction on to whichever IRedCmd is stored in cmd.
 */
using LanleTo.Core;

namespace LanleTo.Core.Localization.Reducer
{
    /*
    Singleton class for text reducing
    */
    public class Reducer
    {

        private static Reducer instance;
        public IRedCmd cmd;

        public static Reducer Instance
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                return instance ?? (instance = new Reducer());
            }
            private set
            {
                instance = value;
            }
        }

        private Reducer()
        {

        }

        public string Reduce(int level, string text)
        {
            // cmd must be assigned first, otherwise this throws NullReferenceException; the int
            // level is cast to ReduceLevel unchecked.
            return cmd.Reduce((ReduceLevel) level, text);
        }
    }
}
