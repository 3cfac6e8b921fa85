/*
 * Builds the array of scanner event IDs for one device, chosen by its event type. Job devices get
 * consecutive IDs just above 200. Button and combined devices get IDs read from the
 * comma-separated device info file, from the row matching the alias or the driver name, or from
 * the "*" row if neither matches. FI_SLSI devices get an empty array, and any other type leaves
 * the table null. CreateTable hands back the stored array itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace DocumentCapture
{
	[SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
	class EventIdTable
	{
		private int[] eventIdTable;

		public int DefaultJobEventId
		{
			get { return 200; }
		}

		public EventIdTable(DeviceInfo deviceInfo)
		{
			this.Initialize(deviceInfo);
		}

		/// <summary>
		/// Scans the file one line at a time and compares the first column, with its quotes
		/// trimmed, exactly to driverName. The first matching row wins, and null means no row
		/// matched.
		/// </summary>
		private static int[] LoadEventId(string driverName, int maxEvents)
		{
			using (StreamReader sr = new StreamReader(SpecialPath.DevInfFile))
			{
				string line = sr.ReadLine();
				while (line != null)
				{
					string[] words = line.Split(',');
					string devName = words[0].Trim('\"');
					if (devName == driverName)
					{
						return ExtractsEventId(words, maxEvents);
					}
					line = sr.ReadLine();
				}
			}
			return null;
		}

		private static int[] ExtractsEventId(string[] words, int maxEvents)
		{
			List<int> list = new List<int>();
			// Column 3 holds the count and the IDs follow from column 4. For example, a row whose
			// column 3 is "3" and columns 4 to 6 are "10","11","12" gives {10, 11} when maxEvents
			// is 2. All three values are still parsed.
			Int32 count = Int32.Parse(words[3].Trim('\"'), CultureInfo.InvariantCulture);
			for (int i = 0; i < count; ++i)
			{
				int evt = Int32.Parse(words[4 + i].Trim('\"'), CultureInfo.InvariantCulture);
				if (list.Count < maxEvents)
				{
					list.Add(evt);
				}
			}
			return list.ToArray();
		}

		private void Initialize(DeviceInfo deviceInfo)
		{
			switch (deviceInfo.EventType)
			{
				case ScannerEventType.Job:
					InitializeJobTypeEventId(deviceInfo);
					break;
				case ScannerEventType.Button:
				case ScannerEventType.Both:
					this.InitializeButtonTypeEventId(deviceInfo);
					break;
				case ScannerEventType.FI_SLSI:
					this.eventIdTable = new int[0];
					break;
				// Unlisted event types leave eventIdTable null, so CreateTable returns null for
				// them.
				default:
					break;
			}
		}

		private void InitializeButtonTypeEventId(DeviceInfo di)
		{
			if (!string.IsNullOrEmpty(di.DevInfAlias))
			{
				// 優先的に device.inf のエイリアスを参照します。
				this.eventIdTable = EventIdTable.LoadEventId(di.DevInfAlias, di.EventCount);
			}
			else
			{
				// ドライバ名で device.inf を検索して、イベントIDを取得します。
				this.eventIdTable = EventIdTable.LoadEventId(di.DriverInfo.Name, di.EventCount);
			}
			// The table is null only when no row matched the alias or driver name.
			if (this.eventIdTable == null)
			{
				// ドライバ名に一致する行がなかった場合は、デフォルトのイベントIDを参照します。
				this.eventIdTable = EventIdTable.LoadEventId("*", di.EventCount);
			}
		}

		private void InitializeJobTypeEventId(DeviceInfo di)
		{
			List<int> tempList = new List<int>();
			// For example, EventCount 3 gives {201, 202, 203}.
			for (int i = 1; i <= di.EventCount; i++)
			{
				tempList.Add(DefaultJobEventId + i);
			}
			this.eventIdTable = tempList.ToArray();
		}

		internal int[] CreateTable()
		{
			return this.eventIdTable;
		}
	}
}
