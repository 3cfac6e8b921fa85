/*
 * A UserControl base that paints itself double-buffered and entirely in WM_PAINT, and that keeps
 * its scroll position when a child control gets focus.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
	public class DoubleBufferedControl : UserControl
	{
		private IContainer components = null;

		public DoubleBufferedControl()
			: base()
		{
			InitializeComponent();

			// ちらつき軽減
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			// オーナードローの場合に必要
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// Returning the current position stops the control from scrolling a newly focused child
		/// into view.
		/// </summary>
		protected override Point ScrollToControl(Control activeControl)
		{
			return this.AutoScrollPosition;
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
			this.components = new Container();
			this.AutoScaleMode = AutoScaleMode.Font;
		}
	}
}
