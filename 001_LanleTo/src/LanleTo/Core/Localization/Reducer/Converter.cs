/*
 * Keeps one lazily created shared Converter whose Convert passes text to whatever IConvCmd has
 * been placed in cmd.
 */
using System;
using System.Text;

namespace LanleTo.Core.Localization.Reducer
{
    public class Converter
    {
        private Converter() { }

        static Converter instance;

        public static Converter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Converter();
                }
                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        public IConvCmd cmd;

        public string Convert(string text)
        {
            // cmd has no default value, so it must be assigned before the first Convert call.
            return cmd.Convert(text);
        }
        
    }
}
