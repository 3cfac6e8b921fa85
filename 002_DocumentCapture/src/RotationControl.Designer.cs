namespace DocumentCapture
{
    partial class RotationControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RotationControl));
            this.noRotRadio = new System.Windows.Forms.RadioButton();
            this.clockwiseRadio = new System.Windows.Forms.RadioButton();
            this.ccwRadio = new System.Windows.Forms.RadioButton();
            this.invRadio = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // noRotRadio
            // 
            resources.ApplyResources(this.noRotRadio, "noRotRadio");
            this.noRotRadio.Checked = true;
            this.noRotRadio.Name = "noRotRadio";
            this.noRotRadio.TabStop = true;
            this.noRotRadio.UseVisualStyleBackColor = true;
            this.noRotRadio.CheckedChanged += new System.EventHandler(this.noRotRadio_CheckedChanged);
            // 
            // clockwiseRadio
            // 
            resources.ApplyResources(this.clockwiseRadio, "clockwiseRadio");
            this.clockwiseRadio.Name = "clockwiseRadio";
            this.clockwiseRadio.UseVisualStyleBackColor = true;
            this.clockwiseRadio.CheckedChanged += new System.EventHandler(this.clockwiseRadio_CheckedChanged);
            // 
            // ccwRadio
            // 
            resources.ApplyResources(this.ccwRadio, "ccwRadio");
            this.ccwRadio.Name = "ccwRadio";
            this.ccwRadio.UseVisualStyleBackColor = true;
            this.ccwRadio.CheckedChanged += new System.EventHandler(this.ccwRadio_CheckedChanged);
            // 
            // invRadio
            // 
            resources.ApplyResources(this.invRadio, "invRadio");
            this.invRadio.Name = "invRadio";
            this.invRadio.UseVisualStyleBackColor = true;
            this.invRadio.CheckedChanged += new System.EventHandler(this.invRadio_CheckedChanged);
            // 
            // RotationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.invRadio);
            this.Controls.Add(this.ccwRadio);
            this.Controls.Add(this.clockwiseRadio);
            this.Controls.Add(this.noRotRadio);
            this.Name = "RotationControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton noRotRadio;
        private System.Windows.Forms.RadioButton clockwiseRadio;
        private System.Windows.Forms.RadioButton ccwRadio;
        private System.Windows.Forms.RadioButton invRadio;
    }
}
