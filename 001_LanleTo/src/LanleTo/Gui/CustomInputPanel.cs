using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

namespace LanleTo.Gui
{
    /// <summary>
    /// The class enabling auto resizing forms when soft keyboard is displayed
    /// </summary>
    public class CustomInputPanel : Component
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public CustomInputPanel()
        {
            InitializeComponent();
            AddInputPanel();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="container"></param>
        public CustomInputPanel(IContainer container)
        {
            // Adding to the container lets the form's components.Dispose release this component
            // too.
            container.Add(this);
            InitializeComponent();
            AddInputPanel();
        }

        /// <summary>
        /// Check if Software input panel is supported on client
        /// </summary>
        public bool SipSupported
        {
            get
            {
                return sipSupported;
            }
        }
        /// <summary>
        /// Starts true and is cleared only when constructing InputPanel throws
        /// NotSupportedException.
        /// </summary>
        private bool sipSupported = true;

        /// <summary>
        /// Screen that have to be resized
        /// </summary>
        public Panel Screen;

        private void AddInputPanel()
        {
            try
            {
                //Add SIP events
                inputPanel = new InputPanel();
                inputPanel.EnabledChanged += new EventHandler(inputPanel_EnabledChanged);
            }
            catch (NotSupportedException)
            {
                sipSupported = false;
            }
        }

        /// <summary>
        /// Event called when SIP appears or disappears. We make form's size changing
        /// </summary>
        private void inputPanel_EnabledChanged(object sender, EventArgs e)
        {
            // Screen must already be set. A null Screen throws NullReferenceException, which this
            // catch does not handle. Refresh calls this with null arguments.
            try
            {
                Screen.Size = inputPanel.VisibleDesktop.Size;

                // The SIP bar's height is removed only while the keyboard is hidden. While it is
                // shown, the visible desktop size is used unchanged.
                if (!inputPanel.Enabled)
                    Screen.Height -= Constants.SIPBarHeight;

            }
            catch (ObjectDisposedException)
            {
                // The event can arrive after something it uses has been disposed. The input panel
                // is then released.
                inputPanel.Dispose();
            }
        }

        /// <summary>
        /// Refresh custom container's size
        /// </summary>
        public void Refresh()
        {
            inputPanel_EnabledChanged(null, null);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private InputPanel inputPanel;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The input panel made in AddInputPanel is released with this component.
            if (disposing && (inputPanel != null))
            {
                inputPanel.EnabledChanged -= new EventHandler(inputPanel_EnabledChanged);
                inputPanel.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion
    }
}
