/*
 * Shows an about box with two tabs: one with version labels, author and web addresses, and one
 * with license text read from the form's resources. The constructor builds the controls, sets the
 * header title and applies the localized resources from the base form. When the form loads, the
 * two bold version labels are filled in at run time.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace LanleTo.Gui
{
	/// <summary>
	/// About box
	/// </summary>
	public class AboutForm : Core.Localization.LocalizedForm
	{
		private Header header;
		private System.Windows.Forms.Label lblVer;
		private System.Windows.Forms.Label lblVALRELIOVer;
		private System.Windows.Forms.Label lblPVer;
		private System.Windows.Forms.Label lblProtVer;
		private System.Windows.Forms.Label lblWrittenBy;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TabControl tbPages;
		private System.Windows.Forms.TabPage tbAbout;
		private System.Windows.Forms.TabPage tbLicense;
		private System.Windows.Forms.Panel screen;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Label lblWeb1;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.Label lblWeb2;
		private System.Windows.Forms.TextBox textBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public AboutForm()
		{
			InitializeComponent();

			// The header is only docked and sized in InitializeComponent, so its title is set
			// here.
			header.Text = "About";
			
			UpdateResources();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When disposing is false, only the base class cleanup runs and the component
			// container is left alone.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.lblVer = new System.Windows.Forms.Label();
			this.lblVALRELIOVer = new System.Windows.Forms.Label();
			this.lblPVer = new System.Windows.Forms.Label();
			this.lblProtVer = new System.Windows.Forms.Label();
			this.lblWrittenBy = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.header = new LanleTo.Gui.Header();
			this.tbPages = new System.Windows.Forms.TabControl();
			this.tbAbout = new System.Windows.Forms.TabPage();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.lblWeb2 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.lblWeb1 = new System.Windows.Forms.Label();
			this.tbLicense = new System.Windows.Forms.TabPage();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.screen = new System.Windows.Forms.Panel();
			this.tbPages.SuspendLayout();
			this.tbAbout.SuspendLayout();
			this.tbLicense.SuspendLayout();
			this.screen.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblVer
			// 
			this.lblVer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblVer.Location = new System.Drawing.Point(3, 4);
			this.lblVer.Name = "lblVer";
			this.lblVer.Size = new System.Drawing.Size(111, 17);
			this.lblVer.Text = "tortaRo Palm Version:";
			// 
			// lblVALRELIOVer
			// 
			this.lblVALRELIOVer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblVALRELIOVer.Location = new System.Drawing.Point(120, 4);
			this.lblVALRELIOVer.Name = "lblVALRELIOVer";
			this.lblVALRELIOVer.Size = new System.Drawing.Size(117, 17);
			this.lblVALRELIOVer.Text = "1.0.0.0";
			// 
			// lblPVer
			// 
			this.lblPVer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblPVer.Location = new System.Drawing.Point(3, 21);
			this.lblPVer.Name = "lblPVer";
			this.lblPVer.Size = new System.Drawing.Size(111, 17);
			this.lblPVer.Text = "Protocol Version:";
			// 
			// lblProtVer
			// 
			this.lblProtVer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblProtVer.Location = new System.Drawing.Point(120, 21);
			this.lblProtVer.Name = "lblProtVer";
			this.lblProtVer.Size = new System.Drawing.Size(117, 17);
			this.lblProtVer.Text = "1.0.0.0";
			// 
			// lblWrittenBy
			// 
			this.lblWrittenBy.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblWrittenBy.Location = new System.Drawing.Point(3, 56);
			this.lblWrittenBy.Name = "lblWrittenBy";
			this.lblWrittenBy.Size = new System.Drawing.Size(68, 19);
			this.lblWrittenBy.Text = "Written by:";
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label8.Location = new System.Drawing.Point(81, 56);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(152, 19);
			this.label8.Text = "Alex \'Sample\' Author";
			// 
			// header
			// 
			this.header.AboutVisible = false;
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(240, 48);
			this.header.TabIndex = 0;
			// 
			// tbPages
			// 
			this.tbPages.Controls.Add(this.tbAbout);
			this.tbPages.Controls.Add(this.tbLicense);
			this.tbPages.Dock = System.Windows.Forms.DockStyle.Top;
			this.tbPages.Location = new System.Drawing.Point(0, 48);
			this.tbPages.Name = "tbPages";
			this.tbPages.SelectedIndex = 0;
			this.tbPages.Size = new System.Drawing.Size(240, 246);
			this.tbPages.TabIndex = 17;
			// 
			// tbAbout
			// 
			this.tbAbout.Controls.Add(this.linkLabel2);
			this.tbAbout.Controls.Add(this.lblWeb2);
			this.tbAbout.Controls.Add(this.linkLabel1);
			this.tbAbout.Controls.Add(this.lblWeb1);
			this.tbAbout.Controls.Add(this.lblVer);
			this.tbAbout.Controls.Add(this.lblVALRELIOVer);
			this.tbAbout.Controls.Add(this.lblProtVer);
			this.tbAbout.Controls.Add(this.lblPVer);
			this.tbAbout.Controls.Add(this.label8);
			this.tbAbout.Controls.Add(this.lblWrittenBy);
			this.tbAbout.Location = new System.Drawing.Point(0, 0);
			this.tbAbout.Name = "tbAbout";
			this.tbAbout.Size = new System.Drawing.Size(240, 223);
			this.tbAbout.Text = "About valreLio";
			// 
			// linkLabel2
			// 
			this.linkLabel2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
			this.linkLabel2.Location = new System.Drawing.Point(97, 92);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(136, 17);
			this.linkLabel2.TabIndex = 22;
			this.linkLabel2.Text = "www.sms-project.example";
			// 
			// lblWeb2
			// 
			this.lblWeb2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblWeb2.Location = new System.Drawing.Point(3, 92);
			this.lblWeb2.Name = "lblWeb2";
			this.lblWeb2.Size = new System.Drawing.Size(88, 17);
			this.lblWeb2.Text = "tortaRo Website:";
			// 
			// linkLabel1
			// 
			this.linkLabel1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
			this.linkLabel1.Location = new System.Drawing.Point(81, 75);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(152, 17);
			this.linkLabel1.TabIndex = 19;
			this.linkLabel1.Text = "www.palm-client.example";
			// 
			// lblWeb1
			// 
			this.lblWeb1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblWeb1.Location = new System.Drawing.Point(3, 75);
			this.lblWeb1.Name = "lblWeb1";
			this.lblWeb1.Size = new System.Drawing.Size(72, 17);
			this.lblWeb1.Text = "valreLio Website:";
			// 
			// tbLicense
			// 
			this.tbLicense.Controls.Add(this.textBox1);
			this.tbLicense.Location = new System.Drawing.Point(0, 0);
			this.tbLicense.Name = "tbLicense";
			this.tbLicense.Size = new System.Drawing.Size(232, 220);
			this.tbLicense.Text = "License";
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(232, 220);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = resources.GetString("textBox1.Text");
			// 
			// screen
			// 
			this.screen.Controls.Add(this.tbPages);
			this.screen.Controls.Add(this.header);
			this.screen.Location = new System.Drawing.Point(0, 0);
			this.screen.Name = "screen";
			this.screen.Size = new System.Drawing.Size(240, 294);
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.screen);
			this.Name = "AboutForm";
			this.Text = "valreLio - About";
			this.Load += new System.EventHandler(this.AboutForm_Load);
			this.tbPages.ResumeLayout(false);
			this.tbAbout.ResumeLayout(false);
			this.tbLicense.ResumeLayout(false);
			this.screen.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void AboutForm_Load(object sender, System.EventArgs e)
		{
			// The value comes from the loaded LanleTo assembly, so the label always shows the
			// running build's version.
			lblVALRELIOVer.Text = Assembly.Load("LanleTo").GetName().Version.ToString();
			// The protocol version is the one the program sends, not read from any assembly.
			lblProtVer.Text = Constants.VerNo;
		}
	}
}
