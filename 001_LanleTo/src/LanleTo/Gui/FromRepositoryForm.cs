/*
 * Downloads a service catalog over HTTP on a separate thread, parses its XML into service
 * candidates indexed by tag, and lets the user narrow them by checked tags and name text before
 * opening one in NewServiceForm. The nested Logic class does the network and parsing work and
 * reports back only through three events. Each form handler for those events moves itself onto the
 * UI thread with Invoke before touching controls. Input stays disabled from Load until the
 * load-ended or error event arrives, and Search rebuilds the service list from the shared items
 * field each time a filter changes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Localization;
using System.Collections.Generic;
using System.Xml;
using System.Net;

namespace LanleTo.Gui
{
    public class FromRepositoryForm : LocalizedForm
    {
        private MainMenu mainMenu1;
        private Panel screen;
        private Header header;
        private Panel panel1;
        private ListView lstSrvs;
        private System.Windows.Forms.Label lblSrvs;
        private ListView lstTags;
        private System.Windows.Forms.Label lblTags;
        private StatusBar stsBar;
        private System.Windows.Forms.BindingSource bindingSource1;
        private Panel panel3;
        private Panel panel2;
        /// <summary>
        /// Created and subscribed to in the constructor, before Load starts LoadProcedure, so no
        /// event can fire before its handler is attached.
        /// </summary>
        private Logic logic;
        /// <summary>
        /// Full candidate list from the last successful load; Search filters it without changing
        /// it, and it stays null until Logic_LoadProcedureEnded runs.
        /// </summary>
        private List<ServiceCandidate> items;
        private MenuItem mnuChoose;
        /// <summary>
        /// Set when any NewServiceForm returns OK; read by FromRepositoryForm_Closing to choose the
        /// dialog result.
        /// </summary>
        private bool modified;
        private Panel panel4;
        private Panel panel5;
        private Label lblFilter;
        private TextBox txtFilter;
        private PictureBox pctReset;

        public FromRepositoryForm()
        {
            logic = new Logic();
            logic.LoadProcedureEndedEvent += new Logic.LoadProcedureEndedHandler(Logic_LoadProcedureEnded);
            logic.ErrorCaused += new Logic.ErrorCausedHandler(Logic_ErrorCaused);
            logic.StatusTextChangedEvent += new Logic.StatusTextChangedHandler(Logic_StatusTextChanged);
            InitializeComponent();

            this.header.Text = "Services Catalog";

            AddMenusToDictionary();
            UpdateResources();
        }

        #region LOCALIZATION

        protected override void AddMenusToDictionary()
        {
            AddMenuToDictionary(this.mnuChoose, "mnuChoose");
        }
        #endregion

        private void FromRepositoryForm_Load(object sender, System.EventArgs e)
        {
            // Everything the user could act on is disabled here; only Logic_LoadProcedureEnded or
            // Logic_ErrorCaused turns it back on.
            pctReset.Enabled = this.lblFilter.Enabled = this.txtFilter.Enabled = mnuChoose.Enabled = lstSrvs.Enabled = lstTags.Enabled = lblTags.Enabled = lblSrvs.Enabled = false;
            // The request runs off the UI thread, so Logic's events arrive on that thread, which
            // is why each handler checks InvokeRequired.
            new Thread(logic.LoadProcedure).Start();
        }

        /// <summary>
        /// ItemCheck fires before the box changes, so the clicked item's Checked still holds its
        /// old value and e.NewValue is used for it instead. Example: A is checked and the user
        /// checks B; A is added via Checked and B via NewValue, giving [A, B].
        /// </summary>
        private void lstTags_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            string search = this.txtFilter.Text;
            List<string> tags = new List<string>();
            foreach (ListViewItem item in lstTags.Items)
            {
                if (item.Index == e.Index)
                {
                    if (e.NewValue == CheckState.Checked)
                        tags.Add(item.Text);
                }
                else
                    if (item.Checked)
                        tags.Add(item.Text);
            };
            Search(search, tags);
        }

        /// <summary>
        /// A candidate is kept only if it carries every tag in tags (an AND, not an OR) and its
        /// name contains search. With tags [x, y], a candidate tagged only x is dropped. No tags
        /// and an empty search keep every candidate.
        /// </summary>
        private void Search(string search, List<string> tags)
        {
            lstSrvs.Items.Clear();
            foreach (ServiceCandidate candidate in items)
            {
                bool condition = true;
                foreach(String tag in tags)
                    if (!candidate.Tags.Contains(tag))
                    {
                        condition = false;
                        break;
                    }
                // Lowering both sides makes the name match case-insensitive; an empty search is
                // contained in every name.
                if (!condition || !candidate.Name.ToLower().Contains(search.ToLower())) continue;
                ListViewItem item = new ListViewItem(candidate.Name);
                item.Tag = candidate;
                lstSrvs.Items.Add(item);
            }
            // The placeholder has no Tag, which is how lstSrvs_SelectedIndexChanged tells it apart
            // from a real candidate.
            if (lstSrvs.Items.Count == 0)
                lstSrvs.Items.Add(new ListViewItem(Utility.Tr("FromRepositoryForm_notfound", "No service found")));
            lstSrvs.Refresh();
            // Choose follows the selection, which the rebuilt list no longer has.
            lstSrvs_SelectedIndexChanged(null, null);
        }

        private void lstSrvs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Exactly one selected item holding a candidate is required, so multi-selection and
            // the placeholder both leave Choose disabled.
            mnuChoose.Enabled = lstSrvs.SelectedIndices.Count == 1 && lstSrvs.Items[lstSrvs.SelectedIndices[0]].Tag != null;
        }

        private void mnuChoose_Click(object sender, EventArgs e)
        {
            // Relies on mnuChoose being enabled only when one selected item holds a
            // ServiceCandidate.
            NewServiceForm form = new NewServiceForm((ServiceCandidate)lstSrvs.Items[lstSrvs.SelectedIndices[0]].Tag);
            if (DialogResult.OK == form.ShowDialog())
                modified = true;
        }

        private void lstSrvs_ItemActivate(object sender, EventArgs e)
        {
            // "No service found" has no candidate, and Choose is disabled on it.
            if (mnuChoose.Enabled)
                mnuChoose_Click(sender, e);
        }
        
        private void FromRepositoryForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The result does not depend on how the form was closed: OK means at least one
            // NewServiceForm returned OK, otherwise Cancel.
            DialogResult = modified ? DialogResult.OK : DialogResult.Cancel;
        }

        private void Logic_LoadProcedureEnded(List<ServiceCandidate> cands, Dictionary<string, List<ServiceCandidate>> dict)
        {
            if (this.InvokeRequired)
            {
                // Invoke is synchronous, so the loader thread waits here until the lists are
                // filled on the UI thread.
                Logic.LoadProcedureEndedHandler handler = new Logic.LoadProcedureEndedHandler(Logic_LoadProcedureEnded);
                // A form closed before the catalog arrived has nothing left to show it on.
                try { this.Invoke(handler, cands, dict); }
                catch (InvalidOperationException) { }
            }
            else
            {
                // Turning mnuChoose on here is temporary: the Search call at the end recomputes it
                // from the empty selection.
                pctReset.Enabled = this.lblFilter.Enabled = this.txtFilter.Enabled = mnuChoose.Enabled = lstSrvs.Enabled = lstTags.Enabled = lblTags.Enabled = lblSrvs.Enabled = true;
                stsBar.ProgressStarted = stsBar.Visible = false;
                lstTags.Items.Clear();
                // One checkbox per distinct tag; item.Tag holds that tag's candidate list, though
                // Search filters by candidate.Tags rather than reading it.
                foreach (string key in dict.Keys)
                {
                    ListViewItem item = new ListViewItem(key);
                    item.Tag = dict[key];
                    lstTags.Items.Add(item);
                }
                lstTags.Refresh();
                lstSrvs.Items.Clear();
                items = cands;
                // No search text and no tags lists every candidate, and ends with Choose disabled
                // because nothing is selected.
                Search("", new List<string>());
            }
        }

        private void Logic_ErrorCaused(string text)
        {
            if (this.InvokeRequired)
            {
                Logic.ErrorCausedHandler handler = new Logic.ErrorCausedHandler(Logic_ErrorCaused);
                try { this.Invoke(handler, text); }
                catch (InvalidOperationException) { }
            }
            else
            {
                pctReset.Enabled = this.lblFilter.Enabled = this.txtFilter.Enabled = mnuChoose.Enabled = lstSrvs.Enabled = lstTags.Enabled = lblTags.Enabled = lblSrvs.Enabled = true;
                stsBar.ProgressStarted = stsBar.Visible = false;
                MessageBox.Show(text, this.header.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                // Closing raises FromRepositoryForm_Closing, which sets Cancel unless a service
                // was already added.
                Close();
            }
        }

        private void Logic_StatusTextChanged(string text)
        {
            // The first status message shows the bar and starts its progress indicator; later
            // messages only replace the text.
            if (this.InvokeRequired)
            {
                Logic.StatusTextChangedHandler handler = new Logic.StatusTextChangedHandler(Logic_StatusTextChanged);
                this.Invoke(handler, text);
            }
            else
            {
                if (!stsBar.Visible)
                    stsBar.Visible = stsBar.ProgressStarted = true;
                stsBar.Text = text;
            }
        }
        
        /// <summary>
        /// Unlike lstTags_ItemCheck, no check is pending here, so each item's Checked is already
        /// current.
        /// </summary>
        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            List<string> tags = new List<string>();
            foreach (ListViewItem item in lstTags.Items)
                if (item.Checked)
                    tags.Add(item.Text);
            Search(txtFilter.Text, tags);
        }

        private void pctReset_Click(object sender, EventArgs e)
        {
            // If the box held text, this raises TextChanged, which already runs Search; the call
            // below still covers the case where the box was empty.
            this.txtFilter.Text = string.Empty;
            List<string> tags = new List<string>();
            foreach (ListViewItem item in lstTags.Items)
                if (item.Checked)
                    tags.Add(item.Text);
            Search("", tags);
        }

        #region Codice generato da Progettazione Windows Form
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FromRepositoryForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuChoose = new System.Windows.Forms.MenuItem();
            this.screen = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblSrvs = new System.Windows.Forms.Label();
            this.lstSrvs = new System.Windows.Forms.ListView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTags = new System.Windows.Forms.Label();
            this.lstTags = new System.Windows.Forms.ListView();
            this.panel5 = new System.Windows.Forms.Panel();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.pctReset = new System.Windows.Forms.PictureBox();
            this.lblFilter = new System.Windows.Forms.Label();
            this.header = new LanleTo.Gui.Header();
            this.stsBar = new LanleTo.Gui.StatusBar();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.screen.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuChoose);
            // 
            // mnuChoose
            // 
            this.mnuChoose.Enabled = false;
            this.mnuChoose.Text = "Choose";
            this.mnuChoose.Click += new System.EventHandler(this.mnuChoose_Click);
            // 
            // screen
            // 
            this.screen.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.screen.Controls.Add(this.panel4);
            this.screen.Controls.Add(this.header);
            this.screen.Controls.Add(this.stsBar);
            this.screen.Location = new System.Drawing.Point(0, 0);
            this.screen.Name = "screen";
            this.screen.Size = new System.Drawing.Size(240, 268);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.panel1);
            this.panel4.Controls.Add(this.panel5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 48);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(240, 201);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 181);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lblSrvs);
            this.panel3.Controls.Add(this.lstSrvs);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(95, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(145, 181);
            // 
            // lblSrvs
            // 
            this.lblSrvs.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.lblSrvs.Location = new System.Drawing.Point(3, 3);
            this.lblSrvs.Name = "lblSrvs";
            this.lblSrvs.Size = new System.Drawing.Size(106, 16);
            this.lblSrvs.Text = "Filtered Services:";
            // 
            // lstSrvs
            // 
            this.lstSrvs.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lstSrvs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstSrvs.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lstSrvs.Location = new System.Drawing.Point(3, 22);
            this.lstSrvs.Name = "lstSrvs";
            this.lstSrvs.Size = new System.Drawing.Size(139, 156);
            this.lstSrvs.TabIndex = 4;
            this.lstSrvs.View = System.Windows.Forms.View.List;
            this.lstSrvs.ItemActivate += new System.EventHandler(this.lstSrvs_ItemActivate);
            this.lstSrvs.SelectedIndexChanged += new System.EventHandler(this.lstSrvs_SelectedIndexChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblTags);
            this.panel2.Controls.Add(this.lstTags);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(95, 181);
            // 
            // lblTags
            // 
            this.lblTags.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.lblTags.Location = new System.Drawing.Point(3, 3);
            this.lblTags.Name = "lblTags";
            this.lblTags.Size = new System.Drawing.Size(70, 16);
            this.lblTags.Text = "Filter Tags:";
            // 
            // lstTags
            // 
            this.lstTags.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstTags.CheckBoxes = true;
            this.lstTags.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lstTags.Location = new System.Drawing.Point(3, 22);
            this.lstTags.Name = "lstTags";
            this.lstTags.Size = new System.Drawing.Size(89, 156);
            this.lstTags.TabIndex = 2;
            this.lstTags.View = System.Windows.Forms.View.List;
            this.lstTags.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstTags_ItemCheck);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.txtFilter);
            this.panel5.Controls.Add(this.pctReset);
            this.panel5.Controls.Add(this.lblFilter);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 181);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(240, 20);
            // 
            // txtFilter
            // 
            this.txtFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtFilter.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.txtFilter.Location = new System.Drawing.Point(63, 0);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(154, 19);
            this.txtFilter.TabIndex = 2;
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // pctReset
            // 
            this.pctReset.Dock = System.Windows.Forms.DockStyle.Right;
            this.pctReset.Image = ((System.Drawing.Image)(resources.GetObject("pctReset.Image")));
            this.pctReset.Location = new System.Drawing.Point(217, 0);
            this.pctReset.Name = "pctReset";
            this.pctReset.Size = new System.Drawing.Size(23, 20);
            this.pctReset.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctReset.Click += new System.EventHandler(this.pctReset_Click);
            // 
            // lblFilter
            // 
            this.lblFilter.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblFilter.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblFilter.Location = new System.Drawing.Point(0, 0);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(63, 20);
            this.lblFilter.Text = "Filter Text";
            // 
            // header
            // 
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.Location = new System.Drawing.Point(0, 0);
            this.header.Name = "header";
            this.header.Size = new System.Drawing.Size(240, 48);
            this.header.TabIndex = 0;
            // 
            // stsBar
            // 
            this.stsBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.stsBar.Location = new System.Drawing.Point(0, 249);
            this.stsBar.Name = "stsBar";
            this.stsBar.Size = new System.Drawing.Size(240, 19);
            this.stsBar.TabIndex = 2;
            this.stsBar.Visible = false;
            // 
            // FromRepositoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.screen);
            this.Menu = this.mainMenu1;
            this.Name = "FromRepositoryForm";
            this.Text = "valreLio - Services Catalog";
            this.Load += new System.EventHandler(this.FromRepositoryForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FromRepositoryForm_Closing);
            this.screen.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        #region Logic Class

        /// <summary>
        /// Does the network fetch and XML parsing, and communicates only by raising its events on
        /// whatever thread calls LoadProcedure.
        /// </summary>
        private class Logic
        {
            public delegate void LoadProcedureEndedHandler(List<ServiceCandidate> cands, Dictionary<string, List<ServiceCandidate>> dict);
            public event LoadProcedureEndedHandler LoadProcedureEndedEvent;

            public delegate void StatusTextChangedHandler(string text);
            public event StatusTextChangedHandler StatusTextChangedEvent;

            public delegate void ErrorCausedHandler(string text);
            public event ErrorCausedHandler ErrorCaused;

            /// <summary>
            /// Expects a root element named services whose service children carry name and url
            /// attributes and tag children whose inner text becomes a tag. A WebException or
            /// XmlException becomes a single ErrorCaused event with a localized message; a
            /// successful load raises LoadProcedureEndedEvent.
            /// </summary>
            public void LoadProcedure()
            {
                try
                {

                    FireStatusTextChanged(Utility.Tr("FromRepositoryForm_sts1", "Loading Catalog ..."));
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Constants.REPOSITORY_URL);
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    XmlReader reader = XmlReader.Create(response.GetResponseStream());
                    XmlDocument doc = new XmlDocument();
                    // The finally closes the reader and response even when Load throws an
                    // XmlException, which is then handled by the outer catch.
                    try
                    {
                        doc.Load(reader);
                    }
                    finally
                    {
                        reader.Close();
                        response.Close();
                    }
                    // Any other root would end the loop below with no event, leaving the form disabled.
                    if (doc.DocumentElement.Name != "services")
                        throw new XmlException();
                    // ChildNodes of the document can include an XML declaration or comments
                    // besides the root; only the services element is processed, and the root check
                    // above means exactly one pass reaches the event.
                    foreach (XmlNode serCatNode in doc.ChildNodes)
                    {
                        if (serCatNode.Name != "services") continue;
                        XmlNodeList nodes = serCatNode.ChildNodes;
                        Dictionary<string, List<ServiceCandidate>> dict = new Dictionary<string, List<ServiceCandidate>>();
                        List<ServiceCandidate> cands = new List<ServiceCandidate>();
                        // Children that are not service elements, such as whitespace or comments,
                        // are skipped.
                        foreach (XmlNode n in nodes)
                        {
                            if (n.Name != "service") continue;
                            ServiceCandidate cand = new ServiceCandidate()
                            {
                                Name = n.Attributes["name"].Value,
                                URL = n.Attributes["url"].Value
                            };
                            XmlNodeList tags = n.ChildNodes;
                            foreach (XmlNode t in tags)
                                if (t.Name == "tag")
                                    cand.Tags.Add(t.InnerText);
                            // A candidate is added to the list of each of its tags; a candidate
                            // listing the same tag twice, as [a, a], appears twice in dict["a"].
                            foreach (string tag in cand.Tags)
                            {
                                if (!dict.ContainsKey(tag))
                                    dict[tag] = new List<ServiceCandidate>();
                                dict[tag].Add(cand);
                            }
                            cands.Add(cand);
                        }
                        FireLoadProcedureEnded(cands, dict);
                    }
                }
                catch (WebException)
                {
                    FireErrorCaused(Utility.Tr("FromRepositoryForm_webex", "Cannot connect to the catalog. Maybe the connection is absent"));
                    return;
                }
                catch (XmlException)
                {
                    FireErrorCaused(Utility.Tr("FromRepositoryForm_xmlex", "Cannot read catalog response. Catalog Response is incorrect"));
                    return;
                }
            }

            private void FireLoadProcedureEnded(List<ServiceCandidate> cands, Dictionary<string, List<ServiceCandidate>> dict)
            {
                // Copying the event into a local before the null check means a handler removed on
                // another thread between the check and the call cannot cause a null invocation;
                // the two other Fire methods use the same pattern.
                LoadProcedureEndedHandler d = LoadProcedureEndedEvent;

                if (d != null)
                    d(cands, dict);
            }

            private void FireStatusTextChanged(string text)
            {
                StatusTextChangedHandler d = StatusTextChangedEvent;

                if (d != null)
                    d(text);
            }

            private void FireErrorCaused(string text)
            {
                ErrorCausedHandler d = ErrorCaused;

                if (d != null)
                    d(text);
            }
        }

        #endregion
    }
}
