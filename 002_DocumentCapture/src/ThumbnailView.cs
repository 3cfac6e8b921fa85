/*
 * Shows each image of the image database as an owner-drawn list view tile, numbered from 1. It
 * turns toolbar clicks, context-menu clicks and drags into events or database moves. List items
 * carry only their page number: DrawItem fetches each thumbnail from the database by item index,
 * so after the database is reordered, renumbering and invalidating is enough to show the new
 * order. SetImageDatabase must be called before BuildItems fills the list and before any thumbnail
 * can be drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DocumentCapture
{
	public partial class ThumbnailView : UserControl
	{
		/// <summary>
		/// ItemDeleteRequestedイベントで呼び出されるデリゲートを表します。
		/// </summary>
		public event EventHandler ItemDeleteRequested;
		public event EventHandler ItemSelectionChanged;
		public event EventHandler RotateLeftButtonClicked;
		public event EventHandler RotateRightButtonClicked;
		/// <summary>
		/// Side of the square thumbnail area in pixels; the image list size, the selection frame
		/// width and the vertical centering of the thumbnail all use it.
		/// </summary>
		private const int ThumbnailItemSize = 176;

		public ThumbnailView()
		{
			InitializeComponent();
			try
			{
				// Reading listview.Handle creates the native window so the message can be sent. A
				// horizontal spacing of 176 + 16 = 192 leaves room for the 8-pixel side margins
				// that DrawImageThumbnail keeps. Any failure here is ignored and the default
				// spacing and renderer stay.
				ListView_SetSpacing(thumbnailListView, ThumbnailItemSize + 16, 202);
				thumbnailToolStrip.Renderer = new ToolStripProfessionalRenderer { RoundedEdges = false };
			}
			catch
			{
			}
		}

		private void thumbnailListView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			// Exceptions while painting one item are swallowed so that the rest of the list still
			// paints.
			try
			{
				DrawImageThumbnail(e);
			}
			catch (OutOfMemoryException)
			{

			}
			catch
			{

			}
		}

		private int MakeLong(short lowPart, short highPart)
		{
			// The ushort cast stops a negative low part from sign-extending into the high word;
			// for 192 and 202 the result is 0x00CA00C0.
			return (int)(ushort)lowPart | (int)highPart << 16;
		}

		private void ListView_SetSpacing(ListView listview, short cx, short cy)
		{
			var LVM_SETICONSPACING = 0x1035;
			UnsafeNativeMethods.SendMessage(listview.Handle, (uint)LVM_SETICONSPACING, IntPtr.Zero, new IntPtr(MakeLong(cx, cy)));
		}

        private IImageDatabaseAccessor dbAccessor;

		public void SetImageDatabase(IImageDatabaseAccessor imageDb)
		{
			this.dbAccessor = imageDb;
		}

		/// <summary>
		/// サムネイルを描画します。
		/// </summary>
		private void DrawImageThumbnail(DrawListViewItemEventArgs e)
		{
			using (var backgroundBrush = new SolidBrush(Color.FromArgb(50, 50, 50)))
			{
				var rect = new Rectangle(e.Bounds.Left + 8, e.Bounds.Top, e.Bounds.Width - 16, e.Bounds.Height);
				e.Graphics.FillRectangle(backgroundBrush, rect);
			}

			// サムネイルが選択されているとき、矩形を描く
			if (thumbnailListView.Items[e.ItemIndex].Selected)
			{
				DrawThumbnailSelection(e);
			}

			var db = GetDatabase();
			if (db != null)
			{
				// サムネイルを描く
				var thumb = db.GetCachedThumbnail(e.ItemIndex);
				if (thumb != null)
				{
					// The thumbnail is centered horizontally in the bounds and vertically within
					// the top 176 pixels; a bounds width of 192 and a 176x120 thumbnail give
					// offsets of 8 across and 28 down.
					var thumbnailRect = new Rectangle(e.Bounds.Left + (e.Bounds.Width - thumb.Width) / 2, e.Bounds.Top + (ThumbnailItemSize - thumb.Height) / 2, thumb.Width, thumb.Height);
					e.Graphics.DrawImage(thumb, thumbnailRect, new Rectangle(0, 0, thumb.Width, thumb.Height), GraphicsUnit.Pixel);
				}
			}

			// サムネイルの下にテキストを描く(選択時のみ)
			var drawn = false;
			// For the focused item, text longer than 10 characters is drawn wrapped in full when
			// it measures about twice the height of its first 10 characters; every other case uses
			// DrawText with word ellipsis.
			if (e.Item.Focused)
			{
				var format = StringFormat.GenericDefault;
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Far;
				// GenericDefault hands out a new format on each call, released here.
				using (format)
				using (Brush brush = new SolidBrush(e.Item.ForeColor))
				{
					if (e.Item.Text.Length > 10)
					{
						var prefixSize = e.Graphics.MeasureString(e.Item.Text.Substring(0, 10), e.Item.Font, e.Bounds.Size, format);
						var fullSize = e.Graphics.MeasureString(e.Item.Text, e.Item.Font, e.Bounds.Size, format);
						if ((fullSize.Height / 2) + 1 > prefixSize.Height)
						{
							drawn = true;
							e.Graphics.DrawString(e.Item.Text, e.Item.Font, brush, e.Bounds, format);
						}
					}
				}
			}
			if (!drawn)
			{
				e.DrawText(TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter | TextFormatFlags.WordEllipsis);
			}
		}

		private ImageDatabase GetDatabase()
		{
			if (dbAccessor != null)
			{
				return dbAccessor.GetDatabase();
			}
			return null;
		}

		/// <summary>
		/// サムネイルを選択状態に描画する。
		/// </summary>
		/// <param name="e">コントロールの再表示要求のDrawListViewItemEventArgsオブジェクト。</param>
		private static void DrawThumbnailSelection(DrawListViewItemEventArgs e)
		{
			// The frame is 176 pixels wide, centered on the item, and runs from 1 pixel below the
			// top of the item to 2 pixels above its bottom.
			var rect = new Rectangle((e.Bounds.Left + e.Bounds.Right) / 2 - (ThumbnailItemSize / 2), e.Bounds.Top + 1, ThumbnailItemSize, e.Bounds.Height - 3);
			using (var pen = new Pen(Color.FromArgb(255, 98, 199, 243), 3))
			{
				e.Graphics.DrawRectangle(pen, rect);
			}
		}

		/// <summary>
		/// データベース内の全イメージに関連付けられたリストアイテムを作成する。
		/// </summary>
		internal void BuildItems()
		{
			var imageDatabase = GetDatabase();
			if (imageDatabase == null) return;

			ImageList imageList = null;
			try
			{
				thumbnailListView.SuspendLayout();
				thumbnailListView.Items.Clear();
				imageList = new ImageList();
				imageList.ColorDepth = ColorDepth.Depth32Bit;
				imageList.ImageSize = new Size(ThumbnailItemSize, ThumbnailItemSize);
				if (thumbnailListView.LargeImageList != null)
				{
					thumbnailListView.LargeImageList.Dispose();
				}
				thumbnailListView.LargeImageList = imageList;

				// Each database image gets one placeholder item, labelled 1 to ItemCount and using
				// image index 0.
				var items = new ListViewItem[imageDatabase.ItemCount];
				for (var i = 0; i < imageDatabase.ItemCount; i++)
				{
					var item = new ListViewItem((i + 1).ToString(CultureInfo.CurrentCulture), 0);
					items[i] = item;
				}
				thumbnailListView.Items.AddRange(items);
				thumbnailListView.ResumeLayout();
				// The list view now holds the new image list, so clearing the local reference
				// keeps the finally block from disposing it.
				imageList = null;
			}
			catch
			{
			}
			finally
			{
				if (imageList != null)
				{
					imageList.Dispose();
				}
			}

			if (thumbnailListView.Items.Count > 0)
			{
				// Selecting the first item raises SelectedIndexChanged, so listeners get
				// ItemSelectionChanged and the toolbar buttons are enabled.
				thumbnailListView.Items[0].Selected = true;
			}
		}

		private void thumbnailListView_DoubleClick(object sender, EventArgs e)
		{
			ShowPicture();
		}

		private void ShowPicture()
		{
			try
			{
				// Only the first selected image opens, in a modal dialog titled with its page
				// number; a missing database or a failed load is swallowed.
				if (thumbnailListView.SelectedIndices.Count > 0)
				{
					using (var form = new ZoomViewForm())
					{
						form.TargetImage = GetDatabase().GetImage(thumbnailListView.SelectedIndices[0]);
						form.Text = thumbnailListView.SelectedItems[0].Text;
						form.ShowDialog(this);
					}
				}
			}
			catch
			{
			}
		}

		private void zoomToolStripButton_Click(object sender, EventArgs e)
		{
			ShowPicture();
		}

		public IEnumerable<int> SelectedIndices
		{
			get
			{
				// The sequence is produced lazily, so callers see the selection as it stands when
				// they iterate it.
				foreach (int i in thumbnailListView.SelectedIndices)
				{
					yield return i;
				}
			}
		}

		/// <summary>
		/// While true, SelectedIndexChanged neither raises ItemSelectionChanged nor refreshes the
		/// toolbar.
		/// </summary>
		private bool lockViewUpdate = false;

		private void thumbnailListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lockViewUpdate)
			{
				return;
			}
			if (this.ItemSelectionChanged != null)
			{
				this.ItemSelectionChanged(this, e);
			}
			UpdateImageEditorUI();
		}

		private void UpdateImageEditorUI()
		{
			var itemEnabled = thumbnailListView.SelectedIndices.Count > 0;
			rotateLeft90ToolStripButton.Enabled = itemEnabled;
			rotateRight90ToolStripButton.Enabled = itemEnabled;
			this.pageDeleteToolStripButton.Enabled = itemEnabled;
		}

		internal void SelectAllItem()
		{
			for (var i = 0; i < thumbnailListView.Items.Count; i++)
			{
				thumbnailListView.Items[i].Selected = true;
			}
		}

		private void pageDeleteToolStripButton_Click(object sender, EventArgs e)
		{
			if (ItemDeleteRequested != null)
			{
				ItemDeleteRequested(this, EventArgs.Empty);
			}
		}

		internal void DeleteItem(int delItem)
		{
			// Only the list item is removed, and the remaining items are renumbered; an
			// out-of-range index is ignored.
			if (delItem >= 0 && delItem < thumbnailListView.Items.Count)
			{
				thumbnailListView.Items.RemoveAt(delItem);
				RefreshItemName();
			}
		}

		internal void SelectItem(int itemIndex)
		{
			// Other items are deselected without notification, and then the target is selected
			// with the lock released so that listeners see the change. itemIndex must not be
			// negative; an index at or past the count just clears the selection.
			lockViewUpdate = true;
			for (var i = 0; i < thumbnailListView.Items.Count; i++)
			{
				if (i != itemIndex)
				{
					thumbnailListView.Items[i].Selected = false;
				}
			}
			lockViewUpdate = false;
			if (thumbnailListView.Items.Count > itemIndex)
			{
				thumbnailListView.Items[itemIndex].Selected = true;
			}
		}

		internal void SelectItems(int[] items)
		{
			// The whole selection is rewritten with notifications suppressed, so neither
			// ItemSelectionChanged nor the toolbar update runs.
			lockViewUpdate = true;
			for (var i = 0; i < thumbnailListView.Items.Count; i++)
			{
				thumbnailListView.Items[i].Selected = Array.IndexOf(items, i) >= 0;
			}
			lockViewUpdate = false;
		}

		private void thumbnailListView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// A drag starts only when exactly one item is selected; its index is carried as an
			// int[], which DragEnter and DragDrop look for.
			if (thumbnailListView.SelectedIndices.Count == 1)
			{
				var indices = new int[thumbnailListView.SelectedIndices.Count];
				for (var i = 0; i < thumbnailListView.SelectedIndices.Count; i++)
				{
					indices[i] = thumbnailListView.SelectedIndices[i];
				}
				DoDragDrop(indices, DragDropEffects.Move);
			}
		}

		private void thumbnailListView_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(int[])) && sender == thumbnailListView)
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		private void thumbnailListView_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(int[])) && sender == thumbnailListView)
			{
				try
				{
					DoThumbnailDragAndDrop(e);
				}
				catch(Exception)
				{
				}
			}
		}

		private void DoThumbnailDragAndDrop(DragEventArgs e)
		{
			var sourceItemIndices = (int[])e.Data.GetData(typeof(int[]));
			Array.Sort(sourceItemIndices);

			var mousePos = thumbnailListView.PointToClient(new Point(e.X, e.Y));
			var targetItem = thumbnailListView.GetItemAt(mousePos.X, mousePos.Y);
			var imageDatabase = GetDatabase();
			// A move needs a drop target and fewer dragged items than the list holds; dropping
			// onto a dragged item cancels it.
			if (targetItem != null && sourceItemIndices.Length > 0 && sourceItemIndices.Length < thumbnailListView.Items.Count)
			{
				// 自分自身にドロップされたら何もしない
				Guid[] sourceItemGuids = new Guid[sourceItemIndices.Length];
				for (var i = 0; i < sourceItemIndices.Length; i++)
				{
					if (sourceItemIndices[i] == targetItem.Index)
					{
						return;
					}
					// Ids are read before anything moves, because each move shifts positions and
					// the indices would stop matching the images.
					sourceItemGuids[i] = (Guid)imageDatabase.GetImageProperty(sourceItemIndices[i], "Id");
				}
				var firstSelectItemGuid = (Guid)imageDatabase.GetImageProperty(sourceItemIndices[0], "Id");
				var targetItemGuid = (Guid)imageDatabase.GetImageProperty(targetItem.Index, "Id");

				for (var i = 0; i < sourceItemIndices.Length; i++)
				{
					var sourceItemGuid = sourceItemGuids[i];
					// The target is found again by Id on each pass, since earlier moves may have
					// shifted its position.
					var targetItemIndex = imageDatabase.FindIndex(targetItemGuid);
					imageDatabase.MoveImage(targetItemIndex, sourceItemGuid, false);
				}
				// The list items are not moved. The code renumbers them, reselects the first moved
				// image at its new position and invalidates the list, and the list is then redrawn
				// from the reordered database.
				RefreshItemName();
				SelectItem(imageDatabase.FindIndex(firstSelectItemGuid));
				thumbnailListView.Invalidate();
			}
		}

		private void RefreshItemName()
		{
			for (var i = 0; i < thumbnailListView.Items.Count; i++)
			{
				thumbnailListView.Items[i].Text = (i + 1).ToString(CultureInfo.CurrentCulture);
			}
		}

		private void thumbnailListView_MouseClick(object sender, MouseEventArgs e)
		{
			var selectionCount = 0;
			foreach (int i in this.SelectedIndices)
			{
				selectionCount++;
			}

			// The context menu opens at the click point only for a right click while something is
			// selected.
			if (selectionCount > 0 && (e.Button & MouseButtons.Right) != 0)
			{
				thumbnailContextMenuStrip.Show(thumbnailListView, e.Location);
			}

		}

		/// <summary>
		/// DeleteSelectedItemsイベントで呼び出されるデリゲートを表します。
		/// </summary>
		public event EventHandler DeleteSelectedItems;
		private void deleteImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (DeleteSelectedItems != null)
			{
				DeleteSelectedItems(this, EventArgs.Empty);
			}
		}

		private void rotateRight90ToolStripButton_Click(object sender, EventArgs e)
		{
			if (RotateRightButtonClicked != null)
			{
				RotateRightButtonClicked(this, EventArgs.Empty);
			}
		}

		private void rotateLeft90ToolStripButton_Click(object sender, EventArgs e)
		{
			if (RotateLeftButtonClicked != null)
			{
				RotateLeftButtonClicked(this, EventArgs.Empty);
			}
		}

		public string GetItemText(int index)
		{
			return thumbnailListView.Items[index].Text;
		}

		/// <summary>
		/// The context-menu rotate items raise the same events as the toolbar rotate buttons.
		/// </summary>
		private void rotateRight90ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (RotateRightButtonClicked != null)
			{
				RotateRightButtonClicked(this, EventArgs.Empty);
			}
		}

		private void rotateLeft90ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (RotateLeftButtonClicked != null)
			{
				RotateLeftButtonClicked(this, EventArgs.Empty);
			}
		}
	}
}
