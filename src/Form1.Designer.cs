namespace InstallCheck {
	partial class Form1 {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.textBoxReport = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxReport
			// 
			this.textBoxReport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxReport.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.textBoxReport.Multiline = true;
			this.textBoxReport.Name = "textBoxReport";
			this.textBoxReport.ReadOnly = true;
			this.textBoxReport.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxReport.WordWrap = false;
			// 
			// Form1
			// 
			this.ClientSize = new System.Drawing.Size(800, 600);
			this.Controls.Add(this.textBoxReport);
			this.Name = "Form1";
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox textBoxReport;
	}
}
