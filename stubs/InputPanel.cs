// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft keyboard of a Windows Mobile
// device. Here it emulates a QVGA device (240x320) whose free screen is 240x294, less the
// 26-px task bar; the keyboard starts hidden. Only the members LanleTo calls are here.
using System;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool enabled;

        public InputPanel() { }

        public InputPanel(IContainer container)
        {
            container.Add(this);
        }

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }

        public Rectangle VisibleDesktop
        {
            get { return new Rectangle(0, 0, 240, 294); }
        }
    }
}
