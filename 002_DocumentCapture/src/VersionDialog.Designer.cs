using System.ComponentModel;
using System.Windows.Forms;

namespace DocumentCapture
{
	partial class VersionDialog
	{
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
			var resources = new ComponentResourceManager(typeof(VersionDialog));
			this.okButton = new Button();
			this.productLabel = new Label();
			this.versionHeaderLabel = new Label();
			this.versionLabel = new Label();
			this.iconPicture = new PictureBox();
			this.copyrightLabel = new Label();
			((ISupportInitialize)(this.iconPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.DialogResult = DialogResult.OK;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// productLabel
			// 
			resources.ApplyResources(this.productLabel, "productLabel");
			this.productLabel.Name = "productLabel";
			// 
			// versionHeaderLabel
			// 
			resources.ApplyResources(this.versionHeaderLabel, "versionHeaderLabel");
			this.versionHeaderLabel.Name = "versionHeaderLabel";
			// 
			// versionLabel
			// 
			resources.ApplyResources(this.versionLabel, "versionLabel");
			this.versionLabel.Name = "versionLabel";
			// 
			// iconPicture
			// 
			resources.ApplyResources(this.iconPicture, "iconPicture");
			this.iconPicture.Name = "iconPicture";
			this.iconPicture.TabStop = false;
			// 
			// copyrightLabel
			// 
			resources.ApplyResources(this.copyrightLabel, "copyrightLabel");
			this.copyrightLabel.Name = "copyrightLabel";
			// 
			// VersionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.copyrightLabel);
			this.Controls.Add(this.iconPicture);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.versionHeaderLabel);
			this.Controls.Add(this.productLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionDialog";
			this.ShowInTaskbar = false;
			((ISupportInitialize)(this.iconPicture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Button okButton;
		private Label productLabel;
		private Label versionHeaderLabel;
		private Label versionLabel;
		private PictureBox iconPicture;
		private Label copyrightLabel;
	}
}
