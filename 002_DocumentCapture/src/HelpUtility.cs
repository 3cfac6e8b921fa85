/*
 * Opens the compiled HTML help file, at a given topic when the ID is nonzero. GetHelpFile looks
 * under "local" beside the executing assembly in a folder named by four hex digits. It tries the
 * current UI culture's LCID first, then the LCID that GetLangId maps from the two-letter language,
 * then 0409.
 */
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Threading;

namespace DocumentCapture
{
	/// <summary>
	/// Help に関するユーティリティです。
	/// </summary>
	internal class HelpUtility
	{
		private const string HelpFileName = "CUHELP.chm";

		public static void ShowHelp(Control parent, int helpId)
		{
			string helpFile = HelpUtility.GetHelpFile();
			// A helpId of 0 opens the help file without choosing a topic.
			if (helpId != 0)
			{
				Help.ShowHelp(
					parent, helpFile, HelpNavigator.TopicId,
					helpId.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				Help.ShowHelp(parent, helpFile);
			}
		}

		private static string GetHelpFile()
		{
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string localeDir = Path.Combine(dir, "local");
			string relPath = Path.Combine(
				Thread.CurrentThread.CurrentUICulture.LCID.ToString("X4", CultureInfo.InvariantCulture), HelpFileName);
			string file = Path.Combine(localeDir, relPath);
			if (File.Exists(file))
			{
				return file;
			}

			// A regional culture without its own folder falls back to its language's folder. For
			// example, fr-CA tries "0C0C" first and then "040C".
			relPath = Path.Combine(HelpUtility.GetLangId().ToString("X4", CultureInfo.InvariantCulture), HelpFileName);
			file = Path.Combine(localeDir, relPath);

			if (File.Exists(file))
			{
				return file;
			}

			// Set Default
			return Path.Combine(localeDir,
				string.Format(CultureInfo.InvariantCulture, 
				"{0}{1}{2}", 1033.ToString("X4", CultureInfo.InvariantCulture), Path.DirectorySeparatorChar, HelpFileName));
		}

		/// <summary>
		/// Maps each listed two-letter language to one fixed LCID. Any other language gets 0x0409.
		/// </summary>
		private static int GetLangId()
		{
			string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
			switch (lang)
			{
				case "fr":
					return 0x040c;
				case "ja":
					return 0x0411;
				case "cs":
					return 0x0405;
				case "da":
					return 0x0406;
				case "nl":
					return 0x0413;
				case "de":
					return 0x0407;
				case "hu":
					return 0x040e;
				case "it":
					return 0x0410;
				case "ko":
					return 0x0412;
				case "pl":
					return 0x0415;
				case "pt":
					return 0x0816;
				case "ro":
					return 0x0418;
				case "ru":
					return 0x0419;
				case "es":
					return 0x0c0a;
				case "tr":
					return 0x041f;
				case "uk":
					return 0x0422;
				default:
					break;
			}

			return 0x0409;
		}
	}
}
