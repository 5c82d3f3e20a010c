using System;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Localization;



namespace LanleTo.Gui {
	public partial class SplashForm : LocalizedForm	{		
		#region Windows Form Designer generated code

		/// <summary> 
		/// Pulire le risorse in uso.
		/// </summary>
		/// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
		protected override void Dispose( bool disposing )					{
			if( disposing && (components != null) )					{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione Windows Form

		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo utilizzando l'editor di codice.
		/// </summary>
		private void InitializeComponent()					{
            this.header = new LanleTo.Gui.Header();
            this.pbar = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.animator = new LanleTo.Gui.Animator();
            this.SuspendLayout();
            // 
            // header
            // 
            this.header.AboutVisible = false;
            this.header.Location = new System.Drawing.Point(0, 38);
            this.header.Name = "header";
            this.header.Size = new System.Drawing.Size(240, 48);
            this.header.TabIndex = 0;
            // 
            // pbar
            // 
            this.pbar.Location = new System.Drawing.Point(3, 109);
            this.pbar.Name = "pbar";
            this.pbar.Size = new System.Drawing.Size(212, 13);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(3, 126);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(234, 17);
            this.lblStatus.Text = "Caricamento in corso . . .";
            // 
            // animator
            // 
            this.animator.Location = new System.Drawing.Point(221, 107);
            this.animator.Name = "animator";
            this.animator.Size = new System.Drawing.Size(16, 16);
            this.animator.Started = true;
            this.animator.TabIndex = 2;
            // 
            // SplashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.animator);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbar);
            this.Controls.Add(this.header);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "SplashForm";
            this.Text = "SplashForm";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.SplashForm_Load);
            this.ResumeLayout(false);
        }
        #endregion

		private System.ComponentModel.IContainer components = null;


		#endregion
	}
}
