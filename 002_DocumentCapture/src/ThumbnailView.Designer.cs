using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
	partial class ThumbnailView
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
			this.components = new Container();
			var resources = new ComponentResourceManager(typeof(ThumbnailView));
			this.thumbnailToolStrip = new ToolStrip();
			this.rotateLeft90ToolStripButton = new ToolStripButton();
			this.rotateRight90ToolStripButton = new ToolStripButton();
			this.pageDeleteToolStripButton = new ToolStripButton();
			this.zoomToolStripButton = new ToolStripButton();
			this.thumbnailContextMenuStrip = new ContextMenuStrip(this.components);
			this.rotateLeft90ToolStripMenuItem = new ToolStripMenuItem();
			this.rotateRight90ToolStripMenuItem = new ToolStripMenuItem();
			this.deleteImageToolStripMenuItem = new ToolStripMenuItem();
			this.thumbnailListView = new DoubleBufferedListView();
			this.thumbnailToolStrip.SuspendLayout();
			this.thumbnailContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// thumbnailToolStrip
			// 
			resources.ApplyResources(this.thumbnailToolStrip, "thumbnailToolStrip");
			this.thumbnailToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			this.thumbnailToolStrip.Items.AddRange(new ToolStripItem[] {
				this.rotateLeft90ToolStripButton,
				this.rotateRight90ToolStripButton,
				this.pageDeleteToolStripButton,
				this.zoomToolStripButton});
			this.thumbnailToolStrip.Name = "thumbnailToolStrip";
			// 
			// rotateLeft90ToolStripButton
			// 
			resources.ApplyResources(this.rotateLeft90ToolStripButton, "rotateLeft90ToolStripButton");
			this.rotateLeft90ToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.rotateLeft90ToolStripButton.Name = "rotateLeft90ToolStripButton";
			this.rotateLeft90ToolStripButton.Click += new System.EventHandler(this.rotateLeft90ToolStripButton_Click);
			// 
			// rotateRight90ToolStripButton
			// 
			resources.ApplyResources(this.rotateRight90ToolStripButton, "rotateRight90ToolStripButton");
			this.rotateRight90ToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.rotateRight90ToolStripButton.Name = "rotateRight90ToolStripButton";
			this.rotateRight90ToolStripButton.Click += new System.EventHandler(this.rotateRight90ToolStripButton_Click);
			// 
			// pageDeleteToolStripButton
			// 
			resources.ApplyResources(this.pageDeleteToolStripButton, "pageDeleteToolStripButton");
			this.pageDeleteToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pageDeleteToolStripButton.Name = "pageDeleteToolStripButton";
			this.pageDeleteToolStripButton.Click += new System.EventHandler(this.pageDeleteToolStripButton_Click);
			// 
			// zoomToolStripButton
			// 
			resources.ApplyResources(this.zoomToolStripButton, "zoomToolStripButton");
			this.zoomToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.zoomToolStripButton.Name = "zoomToolStripButton";
			this.zoomToolStripButton.Click += new System.EventHandler(this.zoomToolStripButton_Click);
			// 
			// thumbnailContextMenuStrip
			// 
			resources.ApplyResources(this.thumbnailContextMenuStrip, "thumbnailContextMenuStrip");
			this.thumbnailContextMenuStrip.Items.AddRange(new ToolStripItem[] {
				this.rotateLeft90ToolStripMenuItem,
				this.rotateRight90ToolStripMenuItem,
				this.deleteImageToolStripMenuItem});
			this.thumbnailContextMenuStrip.Name = "thumbnailContextMenuStrip";
			// 
			// rotateLeft90ToolStripMenuItem
			// 
			resources.ApplyResources(this.rotateLeft90ToolStripMenuItem, "rotateLeft90ToolStripMenuItem");
			this.rotateLeft90ToolStripMenuItem.Name = "rotateLeft90ToolStripMenuItem";
			this.rotateLeft90ToolStripMenuItem.Click += new System.EventHandler(this.rotateLeft90ToolStripMenuItem_Click);
			// 
			// rotateRight90ToolStripMenuItem
			// 
			resources.ApplyResources(this.rotateRight90ToolStripMenuItem, "rotateRight90ToolStripMenuItem");
			this.rotateRight90ToolStripMenuItem.Name = "rotateRight90ToolStripMenuItem";
			this.rotateRight90ToolStripMenuItem.Click += new System.EventHandler(this.rotateRight90ToolStripMenuItem_Click);
			// 
			// deleteImageToolStripMenuItem
			// 
			resources.ApplyResources(this.deleteImageToolStripMenuItem, "deleteImageToolStripMenuItem");
			this.deleteImageToolStripMenuItem.Name = "deleteImageToolStripMenuItem";
			this.deleteImageToolStripMenuItem.Click += new System.EventHandler(this.deleteImageToolStripMenuItem_Click);
			// 
			// thumbnailListView
			// 
			resources.ApplyResources(this.thumbnailListView, "thumbnailListView");
			this.thumbnailListView.AllowDrop = true;
			this.thumbnailListView.BackColor = Color.Black;
			this.thumbnailListView.BorderStyle = BorderStyle.None;
			this.thumbnailListView.ForeColor = Color.White;
			this.thumbnailListView.GridLines = true;
			this.thumbnailListView.HideSelection = false;
			this.thumbnailListView.Name = "thumbnailListView";
			this.thumbnailListView.OwnerDraw = true;
			this.thumbnailListView.UseCompatibleStateImageBehavior = false;
			this.thumbnailListView.DrawItem += new DrawListViewItemEventHandler(this.thumbnailListView_DrawItem);
			this.thumbnailListView.ItemDrag += new ItemDragEventHandler(this.thumbnailListView_ItemDrag);
			this.thumbnailListView.SelectedIndexChanged += new System.EventHandler(this.thumbnailListView_SelectedIndexChanged);
			this.thumbnailListView.DragDrop += new DragEventHandler(this.thumbnailListView_DragDrop);
			this.thumbnailListView.DragEnter += new DragEventHandler(this.thumbnailListView_DragEnter);
			this.thumbnailListView.DoubleClick += new System.EventHandler(this.thumbnailListView_DoubleClick);
			this.thumbnailListView.MouseClick += new MouseEventHandler(this.thumbnailListView_MouseClick);
			// 
			// ThumbnailView
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.Black;
			this.Controls.Add(this.thumbnailListView);
			this.Controls.Add(this.thumbnailToolStrip);
			this.Name = "ThumbnailView";
			this.thumbnailToolStrip.ResumeLayout(false);
			this.thumbnailToolStrip.PerformLayout();
			this.thumbnailContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private DoubleBufferedListView thumbnailListView;
		private ToolStrip thumbnailToolStrip;
		private ToolStripButton pageDeleteToolStripButton;
		private ToolStripButton zoomToolStripButton;
		private ToolStripButton rotateRight90ToolStripButton;
		private ContextMenuStrip thumbnailContextMenuStrip;
		private ToolStripMenuItem deleteImageToolStripMenuItem;
		private ToolStripButton rotateLeft90ToolStripButton;
		private ToolStripMenuItem rotateLeft90ToolStripMenuItem;
		private ToolStripMenuItem rotateRight90ToolStripMenuItem;
	}
}
