/*
 * Asks for a service name and URL, then builds and optionally stores a new service on a background
 * thread. mnuSave_Click checks the trimmed fields, copies them to _name and _url, and starts
 * CreateService. That thread fetches the service through ServiceLogic, asks the user on the UI
 * thread whether to keep it, and persists it on Yes, then runs the OnNewServiceCreated callback
 * and closes. The worker reaches the UI only through Invoke: it passes text in _textToShow and
 * gets the answer back in toContinue.
 */
using valrelio.core.persist;
using valrelio.core;
using System;
using System.Text;
using System.Windows.Forms;
namespace valrelio.gui
{
    public class NewServiceForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private valrelio.gui.Header header1;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.StatusBar stsBar;
        private System.Windows.Forms.MenuItem mnuSave;
        private System.Windows.Forms.Panel screen;
        private System.Windows.Forms.Panel panel1;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;

        /// <summary>
        /// Built by CreateService. RequestPersist reads its Welcome, and PersistService takes it by
        /// ref, so the save may replace it.
        /// </summary>
        private Service s = null;
        private OnNewServiceCreated OnNewServiceCreated;

        /// <summary>
        /// Carries the text for the next UpdateStatus, ShowMessage or ShowError. It is set just
        /// before each Invoke, and Invoke waits, so no text is overwritten before it is shown.
        /// </summary>
        private String _textToShow;
        private String _name;
        private String _url;
        /// <summary>
        /// Written on the UI thread by RequestPersist, and read by the worker only after that
        /// Invoke has returned.
        /// </summary>
        private Boolean toContinue;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.stsBar = new System.Windows.Forms.StatusBar();
            this.header1 = new valrelio.gui.Header();
            this.screen = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            System.Windows.Forms.MainMenu mainMenu1 = new System.Windows.Forms.MainMenu();
            this.screen.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            mainMenu1.MenuItems.Add(this.mnuSave);
            // 
            // mnuSave
            // 
            this.mnuSave.Text = "Salva";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // lblName
            // 
            this.lblName.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblName.Location = new System.Drawing.Point(3, 7);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(49, 20);
            this.lblName.Text = "Nome";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(58, 6);
            this.txtName.MaxLength = 50;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(179, 21);
            this.txtName.TabIndex = 2;
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new System.Drawing.Point(58, 33);
            this.txtUrl.MaxLength = 255;
            this.txtUrl.Multiline = true;
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(179, 42);
            this.txtUrl.TabIndex = 4;
            this.txtUrl.Text = "http://";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(3, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 20);
            this.label1.Text = "URL";
            // 
            // stsBar
            // 
            this.stsBar.Location = new System.Drawing.Point(0, 246);
            this.stsBar.Name = "stsBar";
            this.stsBar.Size = new System.Drawing.Size(240, 22);
            // 
            // header1
            // 
            this.header1.BackColor = System.Drawing.SystemColors.Window;
            this.header1.Dock = System.Windows.Forms.DockStyle.Top;
            this.header1.Location = new System.Drawing.Point(0, 0);
            this.header1.Name = "header1";
            this.header1.Size = new System.Drawing.Size(240, 48);
            this.header1.TabIndex = 0;
            this.header1.Title = "Nuovo Servizio";
            // 
            // screen
            // 
            this.screen.Controls.Add(this.stsBar);
            this.screen.Controls.Add(this.panel1);
            this.screen.Controls.Add(this.header1);
            this.screen.Location = new System.Drawing.Point(0, 0);
            this.screen.Name = "screen";
            this.screen.Size = new System.Drawing.Size(240, 268);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblName);
            this.panel1.Controls.Add(this.txtName);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.txtUrl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 48);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 220);
            // 
            // inputPanel
            // 
            this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
            // 
            // NewServiceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.screen);
            this.Menu = mainMenu1;
            this.Name = "NewServiceForm";
            this.Text = "VALRELIO - Nuovo Servizio";
            this.Load += new System.EventHandler(this.NewServiceForm_Load);
            this.screen.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Only ApplyClose calls the callback, after a successful save.
        /// </summary>
        public NewServiceForm(OnNewServiceCreated OnNewServiceCreated)
        {
            this.OnNewServiceCreated = OnNewServiceCreated;
            InitializeComponent();
        }

        private void mnuSave_Click(object sender, EventArgs e)
        {
            String name = txtName.Text.Trim(),
                url = txtUrl.Text.Trim();

            // Fields are trimmed first, so input made only of spaces counts as empty and no thread
            // starts.
            if (name.Length == 0)
            {
                MessageBox.Show("Il campo 'Nome' è obbligatorio!", "Nuovo Servizio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            if (url.Length == 0)
            {
                MessageBox.Show("Il campo 'URL' è obbligatorio!", "Nuovo Servizio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // The thread entry takes no arguments, so the values reach CreateService through these
            // fields.
            _name = name;
            _url = url;

            MessageBox.Show("Si procederà adesso allo scaricamento delle informazioni", "Nuovo Servizio", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);            
            // One creation thread at a time: Save comes back once the thread has ended.
            mnuSave.Enabled = false;
            new System.Threading.Thread(CreateService).Start();
        }

        private void CreateService()
        {
            this._textToShow = "Creazione Nuovo Servizio . . .";
            this.Invoke(new EventHandler(UpdateStatus));

            try
            {    
                // An exception from fetching or from storing lands in the catch below. There
                // ShowError shows the message and turns Save back on.
                this.s = ServiceLogic.CreateService(_name, _url);
                this.Invoke(new EventHandler(this.RequestPersist));

                /* user want to save the service */
                if (toContinue)
                {
                    ServiceLogic.PersistService(ref s);

                    this._textToShow = "Servizio Creato";
                    this.Invoke(new EventHandler(UpdateStatus));

                    this._textToShow = "Servizio Creato";
                    this.Invoke(new EventHandler(ShowMessage));
                    this.Invoke(new EventHandler(ApplyClose));
                }
                /* user don't want to save  */
                else
                {
                    this._textToShow = "Operazione Annullata";
                    this.Invoke(new EventHandler(UpdateStatus));
                }
            }
            catch (Exception ex)
            {
                this._textToShow = "Operazione Abortita!";
                this.Invoke(new EventHandler(UpdateStatus));

                this._textToShow = "Errore nella prelevazione dati: '" + ex.Message + "'";
                this.Invoke(new EventHandler(ShowError));                
            }
        }

        private void RequestPersist(object sender, EventArgs e)
        {
            StringBuilder b = new StringBuilder();   
            // The welcome text, when it has a value, goes above the question, separated by "\r".
            if (!s.Welcome.IsNull)
            {
                b.Append(s.Welcome.Value + "\r");
            }
            b.Append("Memorizzare il servizio ?");
            toContinue = MessageBox.Show(b.ToString(), "Nuovo Servizio", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
            // A No answer turns Save back on so the user can edit and retry. A Yes keeps it off
            // until the form closes.
            mnuSave.Enabled = !toContinue;
        }

        private void UpdateStatus(object sender, EventArgs e)
        {
            stsBar.Text = _textToShow;
        }

        private void ShowMessage(object sender, EventArgs e)
        {
            MessageBox.Show(_textToShow, "Nuovo Servizio", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        private void ShowError(object sender, EventArgs e)
        {
            mnuSave.Enabled = true;
            MessageBox.Show(_textToShow, "Nuovo Servizio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        private void ApplyClose(object sender, EventArgs e)
        {
            // Notifies the creator, with no arguments, before the form closes.
            this.OnNewServiceCreated.Invoke();
            this.Close();
        }

        private void inputPanel_EnabledChanged(object sender, EventArgs e)
        {
            this.screen.Size = this.inputPanel.VisibleDesktop.Size;

            if (!this.inputPanel.Enabled)
            {
                // The screen panel follows the visible desktop, and loses 26 more in height when
                // the input panel is off.
                this.screen.Height -= 26;
            }
        }

        private void NewServiceForm_Load(object sender, EventArgs e)
        {
            // Sizes the screen once at load, before any input panel change has fired.
            this.inputPanel_EnabledChanged(null, null);
        }
    }
}
