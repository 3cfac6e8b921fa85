using System;
using System.Reflection;
using System.Windows.Forms;
using DocumentCapture.Properties;

namespace DocumentCapture
{
	public partial class VersionDialog : Form
	{
		public VersionDialog()
		{
			InitializeComponent();
			productLabel.Text = Resources.String_AppName;
			var assembly = Assembly.GetExecutingAssembly();
			var ver = assembly.GetName().Version;
			versionLabel.Text = ver.ToString(3);
			var attribs = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			if (attribs != null && attribs.Length > 0)
			{
				var copyright = (AssemblyCopyrightAttribute)attribs[0];
				copyrightLabel.Text = copyright.Copyright;
			}
			iconPicture.Image = Resources.CopyUtility.ToBitmap();
		}
	}
}
