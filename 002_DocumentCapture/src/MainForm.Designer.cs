namespace DocumentCapture
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
				if (imageDatabase != null)
				{
					imageDatabase.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			this.pageInfoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.documentInfoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.left90ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.right90ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.versionInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.scanToolStrip = new System.Windows.Forms.ToolStrip();
			this.scn_StartLabel = new System.Windows.Forms.ToolStripLabel();
			this.scanLabel = new System.Windows.Forms.ToolStripLabel();
			this.scnBtnStart_Label = new System.Windows.Forms.ToolStripLabel();
			this.scanToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.scnEndLabel = new System.Windows.Forms.ToolStripLabel();
			this.toolStripSpace1 = new System.Windows.Forms.ToolStripLabel();
			this.edit_StartLabel = new System.Windows.Forms.ToolStripLabel();
			this.printLabel = new System.Windows.Forms.ToolStripLabel();
			this.editBtnStart_Label = new System.Windows.Forms.ToolStripLabel();
			this.printToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.editEndLabel = new System.Windows.Forms.ToolStripLabel();
			this.thumbnailView1 = new ThumbnailView();
			this.statusStrip1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.scanToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.pageInfoToolStripStatusLabel,
            this.documentInfoToolStripStatusLabel});
			resources.ApplyResources(this.statusStrip1, "statusStrip1");
			this.statusStrip1.Name = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
			this.toolStripStatusLabel1.Spring = true;
			// 
			// toolStripProgressBar1
			// 
			this.toolStripProgressBar1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripProgressBar1.Name = "toolStripProgressBar1";
			resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
			// 
			// pageInfoToolStripStatusLabel
			// 
			this.pageInfoToolStripStatusLabel.Name = "pageInfoToolStripStatusLabel";
			resources.ApplyResources(this.pageInfoToolStripStatusLabel, "pageInfoToolStripStatusLabel");
			// 
			// documentInfoToolStripStatusLabel
			// 
			this.documentInfoToolStripStatusLabel.Name = "documentInfoToolStripStatusLabel";
			resources.ApplyResources(this.documentInfoToolStripStatusLabel, "documentInfoToolStripStatusLabel");
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.scanToolStripMenuItem,
            this.editToolStripMenuItem,
            this.helpToolStripMenuItem});
			resources.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.Name = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripMenuItem,
            this.toolStripSeparator2,
            this.closeToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
			// 
			// printToolStripMenuItem
			// 
			resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
			this.printToolStripMenuItem.Name = "printToolStripMenuItem";
			this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// closeToolStripMenuItem
			// 
			this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
			resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
			this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
			// 
			// scanToolStripMenuItem
			// 
			this.scanToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectScannerToolStripMenuItem,
            this.startScanToolStripMenuItem});
			this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
			resources.ApplyResources(this.scanToolStripMenuItem, "scanToolStripMenuItem");
			// 
			// selectScannerToolStripMenuItem
			// 
			this.selectScannerToolStripMenuItem.Name = "selectScannerToolStripMenuItem";
			resources.ApplyResources(this.selectScannerToolStripMenuItem, "selectScannerToolStripMenuItem");
			this.selectScannerToolStripMenuItem.Click += new System.EventHandler(this.selectScannerToolStripMenuItem_Click);
			// 
			// startScanToolStripMenuItem
			// 
			resources.ApplyResources(this.startScanToolStripMenuItem, "startScanToolStripMenuItem");
			this.startScanToolStripMenuItem.Name = "startScanToolStripMenuItem";
			this.startScanToolStripMenuItem.Click += new System.EventHandler(this.startScanToolStripMenuItem_Click);
			// 
			// editToolStripMenuItem
			// 
			this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.left90ToolStripMenuItem,
            this.right90ToolStripMenuItem,
            this.toolStripSeparator1,
            this.deleteToolStripMenuItem,
            this.selectAllToolStripMenuItem});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
			this.editToolStripMenuItem.DropDownOpening += new System.EventHandler(this.editToolStripMenuItem_DropDownOpening);
			// 
			// left90ToolStripMenuItem
			// 
			resources.ApplyResources(this.left90ToolStripMenuItem, "left90ToolStripMenuItem");
			this.left90ToolStripMenuItem.Name = "left90ToolStripMenuItem";
			this.left90ToolStripMenuItem.Click += new System.EventHandler(this.left90ToolStripMenuItem_Click);
			// 
			// right90ToolStripMenuItem
			// 
			resources.ApplyResources(this.right90ToolStripMenuItem, "right90ToolStripMenuItem");
			this.right90ToolStripMenuItem.Name = "right90ToolStripMenuItem";
			this.right90ToolStripMenuItem.Click += new System.EventHandler(this.right90ToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// deleteToolStripMenuItem
			// 
			resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// selectAllToolStripMenuItem
			// 
			this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
			resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
			this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.versionInformationToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
			// 
			// helpToolStripMenuItem1
			// 
			resources.ApplyResources(this.helpToolStripMenuItem1, "helpToolStripMenuItem1");
			this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
			this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
			// 
			// versionInformationToolStripMenuItem
			// 
			this.versionInformationToolStripMenuItem.Name = "versionInformationToolStripMenuItem";
			resources.ApplyResources(this.versionInformationToolStripMenuItem, "versionInformationToolStripMenuItem");
			this.versionInformationToolStripMenuItem.Click += new System.EventHandler(this.versionInformationToolStripMenuItem_Click);
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 10000;
			this.toolTip1.BackColor = System.Drawing.Color.White;
			this.toolTip1.ForeColor = System.Drawing.Color.Black;
			this.toolTip1.InitialDelay = 1000;
			this.toolTip1.IsBalloon = true;
			this.toolTip1.ReshowDelay = 100;
			this.toolTip1.ShowAlways = true;
			// 
			// scanToolStrip
			// 
			resources.ApplyResources(this.scanToolStrip, "scanToolStrip");
			this.scanToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.scanToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scn_StartLabel,
            this.scanLabel,
            this.scnBtnStart_Label,
            this.scanToolStripButton,
            this.scnEndLabel,
            this.toolStripSpace1,
            this.edit_StartLabel,
            this.printLabel,
            this.editBtnStart_Label,
            this.printToolStripButton,
            this.editEndLabel});
			this.scanToolStrip.Name = "scanToolStrip";
			this.scanToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			// 
			// scn_StartLabel
			// 
			resources.ApplyResources(this.scn_StartLabel, "scn_StartLabel");
			this.scn_StartLabel.Name = "scn_StartLabel";
			this.scn_StartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			// 
			// scanLabel
			// 
			this.scanLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_b;
			resources.ApplyResources(this.scanLabel, "scanLabel");
			this.scanLabel.Name = "scanLabel";
			this.scanLabel.Padding = new System.Windows.Forms.Padding(2, 0, 8, 0);
			// 
			// scnBtnStart_Label
			// 
			this.scnBtnStart_Label.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_c;
			resources.ApplyResources(this.scnBtnStart_Label, "scnBtnStart_Label");
			this.scnBtnStart_Label.Name = "scnBtnStart_Label";
			this.scnBtnStart_Label.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			// 
			// scanToolStripButton
			// 
			this.scanToolStripButton.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_d;
			resources.ApplyResources(this.scanToolStripButton, "scanToolStripButton");
			this.scanToolStripButton.Name = "scanToolStripButton";
			this.scanToolStripButton.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
			this.scanToolStripButton.Click += new System.EventHandler(this.scanToolStripButton_Click);
			// 
			// scnEndLabel
			// 
			resources.ApplyResources(this.scnEndLabel, "scnEndLabel");
			this.scnEndLabel.Name = "scnEndLabel";
			this.scnEndLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			// 
			// toolStripSpace1
			// 
			this.toolStripSpace1.Name = "toolStripSpace1";
			this.toolStripSpace1.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
			resources.ApplyResources(this.toolStripSpace1, "toolStripSpace1");
			// 
			// edit_StartLabel
			// 
			this.edit_StartLabel.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.edit_StartLabel, "edit_StartLabel");
			this.edit_StartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
			this.edit_StartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
			this.edit_StartLabel.Name = "edit_StartLabel";
			this.edit_StartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			// 
			// printLabel
			// 
			this.printLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_b;
			resources.ApplyResources(this.printLabel, "printLabel");
			this.printLabel.Name = "printLabel";
			this.printLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
			// 
			// editBtnStart_Label
			// 
			this.editBtnStart_Label.BackColor = System.Drawing.SystemColors.Control;
			this.editBtnStart_Label.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_c;
			resources.ApplyResources(this.editBtnStart_Label, "editBtnStart_Label");
			this.editBtnStart_Label.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
			this.editBtnStart_Label.ForeColor = System.Drawing.SystemColors.ControlLight;
			this.editBtnStart_Label.Name = "editBtnStart_Label";
			this.editBtnStart_Label.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			// 
			// printToolStripButton
			// 
			this.printToolStripButton.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_d;
			resources.ApplyResources(this.printToolStripButton, "printToolStripButton");
			this.printToolStripButton.Name = "printToolStripButton";
			this.printToolStripButton.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
			this.printToolStripButton.Click += new System.EventHandler(this.printToolStripButton_Click);
			// 
			// editEndLabel
			// 
			resources.ApplyResources(this.editEndLabel, "editEndLabel");
			this.editEndLabel.Name = "editEndLabel";
			this.editEndLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			// 
			// thumbnailView1
			// 
			this.thumbnailView1.BackColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.thumbnailView1, "thumbnailView1");
			this.thumbnailView1.Name = "thumbnailView1";
			this.thumbnailView1.ItemSelectionChanged += new System.EventHandler(this.thumbnailView1_ItemSelectionChanged);
			this.thumbnailView1.RotateLeftButtonClicked += new System.EventHandler(this.thumbnailView1_RotateLeftButtonClicked);
			this.thumbnailView1.RotateRightButtonClicked += new System.EventHandler(this.thumbnailView1_RotateRightButtonClicked);
			this.thumbnailView1.DeleteSelectedItems += new System.EventHandler(this.thumbnailView1_DeleteSelectedItems);
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.thumbnailView1);
			this.Controls.Add(this.scanToolStrip);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.scanToolStrip.ResumeLayout(false);
			this.scanToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem scanToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem selectScannerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startScanToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem versionInformationToolStripMenuItem;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ToolStripStatusLabel documentInfoToolStripStatusLabel;
		private System.Windows.Forms.ToolStripStatusLabel pageInfoToolStripStatusLabel;
		private System.Windows.Forms.ToolStripLabel scn_StartLabel;
		private System.Windows.Forms.ToolStripLabel scanLabel;
		private System.Windows.Forms.ToolStripLabel scnBtnStart_Label;
		private System.Windows.Forms.ToolStripButton scanToolStripButton;
		private System.Windows.Forms.ToolStripLabel scnEndLabel;
		private System.Windows.Forms.ToolStripLabel toolStripSpace1;
		private System.Windows.Forms.ToolStripLabel edit_StartLabel;
		private System.Windows.Forms.ToolStripLabel printLabel;
		private System.Windows.Forms.ToolStripLabel editBtnStart_Label;
		private System.Windows.Forms.ToolStripLabel editEndLabel;
		private System.Windows.Forms.ToolStrip scanToolStrip;
		private ThumbnailView thumbnailView1;
		private System.Windows.Forms.ToolStripButton printToolStripButton;
		private System.Windows.Forms.ToolStripMenuItem left90ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem right90ToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
	}
}
