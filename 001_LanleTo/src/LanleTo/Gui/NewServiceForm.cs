/*
 * Collects a name and URL for a new service, checks both, and hands the work to the nested Logic
 * object on background threads so the form stays responsive. Logic reports progress, results and
 * failures only through its events, which fire on the worker thread, so each form handler
 * re-invokes itself on the UI thread before touching controls. A successful creation asks the user
 * whether to save, and a yes starts a second worker. A successful save closes the form. Input
 * controls are disabled while a worker runs and are re-enabled by whichever result handler fires.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Data;
using System.Threading;
using LanleTo.Core.Localization;
using LanleTo.Core.Localization.Reducer;

namespace LanleTo.Gui
{
    public class NewServiceForm : LocalizedForm
    {
        private Header header;
        private Label lblName;
        private TextBox txtName;
        private TextBox txtUrl;
        private Label lblUrl;
        private MenuItem mnuSave;
        private Panel screen;
        private Panel panel1;
        private CustomInputPanel customInputPanel;
        private StatusBar stsBar;
        private Logic logic;

        public NewServiceForm()
        {
            logic = new Logic();
            logic.StatusTextChangedEvent +=new Logic.StatusTextChangedHandler(Logic_StatusTextChanged);
            logic.ServiceSavedEvent +=new Logic.ServiceSavedHandler(Logic_ServiceSaved);
            logic.ServiceCreatedEvent+=new Logic.ServiceCreatedHandler(Logic_ServiceCreated);
            logic.ErrorCausedEvent+=new Logic.ErrorCausedHandler(Logic_ErrorCaused);

            InitializeComponent();
            
            header.Text = "New Service";

            AddMenusToDictionary();
            UpdateResources();
        }

        public NewServiceForm(ServiceCandidate sc)
            : this()
        {
            txtName.Text = sc.Name;
            txtUrl.Text = sc.URL;
        }

        protected override void AddMenusToDictionary()
        {
            AddMenuToDictionary(mnuSave, "mnuSave");
        }

        private void mnuSave_Click(object sender, EventArgs e)
        {
            //Name
            string name = txtName.Text.Trim();
            // The name is checked after trimming, so input made only of spaces counts as empty and
            // stops the save with a warning.
            if (name.Length == 0)
            {
                MessageBox.Show(Utility.Tr("NewServiceForm_needname", "Field 'Name' is needed"), header.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            //URL
            string url = txtUrl.Text.Trim();
            if (url.Length == 0)
            {
                MessageBox.Show(Utility.Tr("NewServiceForm_needurl", "Field 'URL' is needed"), header.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // The values are copied into Logic before the thread starts, and the worker reads them
            // from these fields rather than from the text boxes.
            logic.Name = name;
            logic.URL = url;

            MessageBox.Show(Utility.Tr("NewServiceForm_nowdl", "valreLio will now doenload service information"), header.Text, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

            // The inputs and the Save menu stay disabled while creation runs, which keeps a second
            // worker from starting. The created, error and saved handlers each re-enable them.
            lblName.Enabled = lblUrl.Enabled = txtName.Enabled = txtUrl.Enabled = mnuSave.Enabled = false;
            //Creation
            new Thread(new ThreadStart(logic.CreateService)).Start();
        }

        private void NewServiceForm_Load(object sender, EventArgs e)
        {
            // Screen is set before Refresh because the resize handler writes to it. When the input
            // panel is unsupported, neither step runs and the panel keeps its designed size.
            if (customInputPanel.SipSupported)
            {
                customInputPanel.Screen = screen;
                customInputPanel.Refresh();
            }
        }

        #region Logic

        public void Logic_StatusTextChanged(string text)
        {
            // This handler is called from the worker thread, so it re-enters itself through Invoke
            // and returns. Only the pass on the UI thread changes the status bar.
            if (this.InvokeRequired)
            {
                Invoke(new Logic.StatusTextChangedHandler(Logic_StatusTextChanged), text);
                return;
            }
            
            // Only the first status message makes the bar visible and sets ProgressStarted; later
            // messages just replace the text.
            if (stsBar.Visible == false)
                stsBar.Visible = stsBar.ProgressStarted = true;

            stsBar.Text = text;
        }

        public void Logic_ServiceCreated(Service s)
        {
            if (InvokeRequired)
            {
                Invoke(new Logic.ServiceCreatedHandler(Logic_ServiceCreated), s);
                return;
            }

            stsBar.Visible = stsBar.ProgressStarted = false;
            lblName.Enabled = lblUrl.Enabled = txtName.Enabled = txtUrl.Enabled = mnuSave.Enabled = true;

            // A null Welcome value becomes an empty string, so the prompt then holds only the rest
            // of the format string after {0}.
            DialogResult dr = MessageBox.Show(string.Format(Utility.Tr("NewServiceForm_savesrv", "{0}\rDo you want to save the service ?"), (s.Welcome.IsNull ? "" : s.Welcome.Value)), header.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (dr == DialogResult.Yes)
                { new Thread(new ThreadStart(logic.PersistService)).Start(); }
        }
        
        public void Logic_ErrorCaused(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Logic.ErrorCausedHandler(Logic_ErrorCaused), text);
                return;
            }

            stsBar.Visible = stsBar.ProgressStarted = false;
            lblName.Enabled = lblUrl.Enabled = txtName.Enabled = txtUrl.Enabled = mnuSave.Enabled = true;
            MessageBox.Show(text, header.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public void Logic_ServiceSaved(Service s)
        {
          if (InvokeRequired)
            {
                Invoke(new Logic.ServiceSavedHandler(Logic_ServiceSaved), s);
                return;
            }

          stsBar.Visible = stsBar.ProgressStarted = false;
          lblName.Enabled = lblUrl.Enabled = txtName.Enabled = txtUrl.Enabled = mnuSave.Enabled = true;

          MessageBox.Show(Utility.Tr("NewServiceForm_newsrv2", "Service Created"), header.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

          // Closing after a save runs NewServiceForm_Closing, which finds Logic.Service set and
          // returns OK.
          Close();
        }

        #endregion

        private void NewServiceForm_Closing(object sender, CancelEventArgs e)
        {
            // The result depends only on whether creation succeeded. Service is assigned before
            // the save prompt appears, so OK is returned even when the user declined to save.
            DialogResult = (logic.Service != null ? DialogResult.OK : DialogResult.Cancel);
        }

        #region Windows Form Designer generated code

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.mnuSave = new MenuItem();
            this.lblName = new Label();
            this.txtName = new TextBox();
            this.txtUrl = new TextBox();
            this.lblUrl = new Label();
            this.header = new Header();
            this.screen = new Panel();
            this.panel1 = new Panel();
            this.stsBar = new StatusBar();
            this.customInputPanel = new CustomInputPanel(this.components);
            MainMenu mainMenu = new MainMenu();
            this.screen.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            mainMenu.MenuItems.Add(this.mnuSave);
            // 
            // mnuSave
            // 
            this.mnuSave.Text = "Save";
            this.mnuSave.Click += new EventHandler(this.mnuSave_Click);
            // 
            // lblName
            // 
            this.lblName.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.lblName.Location = new Point(3, 7);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(49, 20);
            this.lblName.Text = "Name";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(58, 6);
            this.txtName.MaxLength = 50;
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(179, 21);
            this.txtName.TabIndex = 2;
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new Point(58, 33);
            this.txtUrl.MaxLength = 255;
            this.txtUrl.Multiline = true;
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new Size(179, 42);
            this.txtUrl.TabIndex = 4;
            this.txtUrl.Text = "http://";
            // 
            // lblUrl
            // 
            this.lblUrl.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.lblUrl.Location = new Point(3, 33);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new Size(49, 20);
            this.lblUrl.Text = "URL";
            // 
            // header
            // 
            this.header.BackColor = SystemColors.Window;
            this.header.Dock = DockStyle.Top;
            this.header.Location = new Point(0, 0);
            this.header.Name = "header";
            this.header.Size = new Size(240, 48);
            this.header.TabIndex = 0;
            // 
            // screen
            // 
            this.screen.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.screen.Controls.Add(this.panel1);
            this.screen.Controls.Add(this.header);
            this.screen.Controls.Add(this.stsBar);
            this.screen.Location = new Point(0, 0);
            this.screen.Name = "screen";
            this.screen.Size = new Size(240, 268);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblName);
            this.panel1.Controls.Add(this.txtName);
            this.panel1.Controls.Add(this.lblUrl);
            this.panel1.Controls.Add(this.txtUrl);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 48);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(240, 201);
            // 
            // stsBar
            // 
            this.stsBar.Dock = DockStyle.Bottom;
            this.stsBar.Location = new Point(0, 249);
            this.stsBar.Name = "stsBar";
            this.stsBar.Size = new Size(240, 19);
            this.stsBar.TabIndex = 5;
            this.stsBar.Visible = false;
            // 
            // NewServiceForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.screen);
            this.Menu = mainMenu;
            this.Name = "NewServiceForm";
            this.Text = "valreLio - New Service";
            this.Load += new EventHandler(this.NewServiceForm_Load);
            this.Closing += new CancelEventHandler(this.NewServiceForm_Closing);
            this.screen.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Holds the state used on the worker side: Name and URL are inputs set by the form, and
        /// Service is the output. Its public methods run as thread entry points and report back
        /// only through the four events.
        /// </summary>
        private class Logic
        {
            #region Events

            public delegate void StatusTextChangedHandler(string text);
            public delegate void ServiceCreatedHandler(Service s);
            public delegate void ServiceSavedHandler(Service s);
            public delegate void ErrorCausedHandler(string text);

            public event StatusTextChangedHandler StatusTextChangedEvent;
            public event ServiceCreatedHandler ServiceCreatedEvent;
            public event ServiceSavedHandler ServiceSavedEvent;
            public event ErrorCausedHandler ErrorCausedEvent;

            #endregion

            public Service Service; //Output
            public string Name, URL; //Input

            public void PersistService()
            {
                try
                {
                    // Service is passed by ref so the persistence call can replace the stored
                    // instance. The saved event then carries that reference.
                    ServiceLogic.PersistService(ref Service);
                    FireServiceSaved(Service);
                }
                catch (Exception ex)
                {
                    FireErrorCaused(string.Format(Utility.Tr("NewServiceForm_cantsave", "Cannot save the Service: {0}"), ex.Message));
                }
            }

            public void CreateService()
            {
                FireStatusTextChanged(Utility.Tr("NewServiceForm_newsrv1", "Service Creation ..."));

                try
                {
                    // If creation throws, Service keeps its previous value, which is null on a
                    // first attempt, and the exception message is shown through ErrorCausedEvent.
                    Service = ServiceLogic.CreateService(Name, URL);
                    FireServiceCreated(Service);
                }
                catch (Exception ex)
                {
                    FireErrorCaused(string.Format(Utility.Tr("NewServiceForm_fetchex", "Fetching data operation failed: {0}"), ex.Message));
                }
            }

            private void FireServiceSaved(Service s)
            {
                // Each Fire method skips raising when nothing is subscribed, and raises the event
                // on the calling worker thread.
                if (ServiceSavedEvent != null)
                    ServiceSavedEvent(s);
            }

            private void FireErrorCaused(string text)
            {
                if (ErrorCausedEvent != null)
                    ErrorCausedEvent(text);
            }

            private void FireStatusTextChanged(string text)
            {
                if (StatusTextChangedEvent != null)
                    StatusTextChangedEvent(text);
            }

            private void FireServiceCreated(Service s)
            {
                if (ServiceCreatedEvent != null)
                    ServiceCreatedEvent(s);
            }
        }
    }
}
