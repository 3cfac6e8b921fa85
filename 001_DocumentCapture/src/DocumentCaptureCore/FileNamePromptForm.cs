/*
 * A fixed dialog offering three radio choices and an OK button. Mode maps the checked choice to a
 * FileNameCreationMode. Layout and texts come from the form's resources, and the counter choice
 * starts checked.
 */
namespace DocumentCaptureCore
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class FileNamePromptForm : Form
    {
        private IContainer components;
        private RadioButton addCounterRadio;
        private Label label1;
        private RadioButton overwriteRadio;
        private RadioButton dontSaveRadio;
        private Button okButton;
        private PictureBox iconPicture;

        public FileNamePromptForm()
        {
            InitializeComponent();
            // The system question icon is shown, zoomed when wider than the picture box. Any
            // failure is ignored so the dialog still opens without it.
            try
            {
                System.Drawing.Bitmap image = System.Drawing.SystemIcons.Question.ToBitmap();
                if (image.Width > iconPicture.Width)
                    iconPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                iconPicture.Image = image;
            }
            catch (Exception)
            {
            }

        }

        public FileNameCreationMode Mode
        {
            get
            {
                // Checks run in the order overwrite, counter, don't save, and the first checked
                // one wins. Counter is also the result when none is checked.
                if (overwriteRadio.Checked)
                    return FileNameCreationMode.Overwrite;

                if (addCounterRadio.Checked)
                    return FileNameCreationMode.Counter;

                if (dontSaveRadio.Checked)
                    return FileNameCreationMode.DontSave;

                return FileNameCreationMode.Counter;
            }
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileNamePromptForm));
            this.addCounterRadio = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.overwriteRadio = new System.Windows.Forms.RadioButton();
            this.dontSaveRadio = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.iconPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.iconPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // addCounterRadio
            // 
            resources.ApplyResources(this.addCounterRadio, "addCounterRadio");
            this.addCounterRadio.Checked = true;
            this.addCounterRadio.Name = "addCounterRadio";
            this.addCounterRadio.TabStop = true;
            this.addCounterRadio.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // overwriteRadio
            // 
            resources.ApplyResources(this.overwriteRadio, "overwriteRadio");
            this.overwriteRadio.Name = "overwriteRadio";
            this.overwriteRadio.UseVisualStyleBackColor = true;
            // 
            // dontSaveRadio
            // 
            resources.ApplyResources(this.dontSaveRadio, "dontSaveRadio");
            this.dontSaveRadio.Name = "dontSaveRadio";
            this.dontSaveRadio.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // iconPicture
            // 
            resources.ApplyResources(this.iconPicture, "iconPicture");
            this.iconPicture.Name = "iconPicture";
            this.iconPicture.TabStop = false;
            // 
            // FileNamePromptForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.iconPicture);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.dontSaveRadio);
            this.Controls.Add(this.overwriteRadio);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.addCounterRadio);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileNamePromptForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.iconPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
