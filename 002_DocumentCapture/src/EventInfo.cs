/*
 * Describes one capture event: its ID, caption, icon, show mask, default project and the projects
 * it accepts. An instance is built from explicit values, from the "Event" section of an INI file,
 * or by copying a template under a new ID. IsSupported decides whether a project can be used with
 * the event. It checks the list of project IDs together with the masks of acceptable project
 * types.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace DocumentCapture
{
	/// <summary>
	/// イベント情報を表すクラスです。
	/// </summary>
	class EventInfo
	{
		private const string EventKey = "Event";

		private readonly int[] projectIDs;
		/// <summary>
		/// Every constructor overwrites this initial value.
		/// </summary>
		private readonly ProjectType[] acceptableTypeMasks = new ProjectType[0];

		public EventInfo(int eventId, string name, int[] supportedProjectId, ProjectType[] masks, int showMask, int defaultProjectId)
		{
			this.Id = eventId;
			this.Name = name;
			this.projectIDs = supportedProjectId;
			this.acceptableTypeMasks = masks;
			this.DefaultProjectId = defaultProjectId;
			this.ShowMask = showMask;
		}

		public EventInfo(string fileName, int modelId)
		{
			IniDocument iniDocument = new IniDocument();
			List<int> id = new List<int>();
			List<ProjectType> type = new List<ProjectType>();
			iniDocument.Load(fileName);
			this.Id = iniDocument.GetValueAsInt(EventKey, "EventID", 0);
			// The default project is looked up in order. First comes the model key, with modelId
			// as four hex digits (0x12AB gives "12AB.DefaultProject"), then "DCU.DefaultProject",
			// then "DefaultProject" with 0 as its default. The value -1 means a key was not found.
			int defaultProject = -1;
			if (modelId != 0)
			{
				defaultProject = iniDocument.GetValueAsInt(EventKey, modelId.ToString("X4", CultureInfo.InvariantCulture) + ".DefaultProject", -1);
			}
			if (defaultProject == -1)
			{
				defaultProject = iniDocument.GetValueAsInt(EventKey, "DCU.DefaultProject", -1);
			}
			if (defaultProject != -1)
			{
				this.DefaultProjectId = defaultProject;
			}
			else
			{
				this.DefaultProjectId = iniDocument.GetValueAsInt(EventKey, "DefaultProject", 0);
			}
			this.ShowMask = ProjectUtility.ReadHex(iniDocument.GetValueAsString(EventKey, "Show", ""));
			string projects = iniDocument.GetValueAsString(EventKey, "Project", "");
			// "Project" is a comma-separated list of decimal IDs, parsed with the invariant
			// culture.
			string[] entries = projects.Split(new char[] { ',' });
			foreach (string projectInfo in entries)
			{
				id.Add(int.Parse(projectInfo, CultureInfo.InvariantCulture));
			}
			this.projectIDs = id.ToArray();
			projects = iniDocument.GetValueAsString(EventKey, "AcceptableProjectType", "");
			// "AcceptableProjectType" is a comma-separated list of hex masks, read through
			// ReadHex.
			entries = projects.Split(new char[] { ',' });
			foreach (string masks in entries)
			{
				type.Add((ProjectType)ProjectUtility.ReadHex(masks));
			}
			this.acceptableTypeMasks = type.ToArray();
			string icon = iniDocument.GetValueAsString(EventKey, "Icon", "");
			if (string.IsNullOrEmpty(icon))
			{
				//  Event/stillcam.ini のアイコン指定が存在しない場合は、
				//  Event/stillcam/icon.png のファイルを自動的に参照します。
				icon = SpecialPath.EventInfoDir + '\\' +
					System.IO.Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
			}
			this.IconFile = icon;
			// The caption is looked up under the event directory by the INI file's base name,
			// using the key "Caption".
			this.Name = ProjectUtility.LoadString(
				SpecialPath.EventInfoDir,
				System.IO.Path.GetFileNameWithoutExtension(fileName),
				"Caption");
		}

		/// <summary>
		/// A supported ID equal to ProjectIdStart acts as a wildcard for any target in the range
		/// from ProjectIdStart up to, but not including, ProjectIdEnd.
		/// </summary>
		public static bool IsCustomProjectId(int supportedId, int target)
		{
			return ((supportedId == ProjectManager.ProjectIdStart) && (target >= ProjectManager.ProjectIdStart && target < ProjectManager.ProjectIdEnd));
		}

		/// <summary>
		/// Returns true as soon as any mask shares a bit with projectTypeMask. An empty mask array
		/// gives false.
		/// </summary>
		private bool IsSupportedProjectType(int projectTypeMask)
		{
			bool result = false;
			foreach (ProjectType mask in this.acceptableTypeMasks)
			{
				int maskValue = (int)mask;
				result = ((maskValue & projectTypeMask) != 0);
				if (result)
				{
					break;
				}
			}

			return result;
		}

		public bool IsSupported(ProjectInfoBase pi)
		{
			if (pi == null)
			{
				return false;
			}
			// Project 0 is accepted whenever the list contains 0, whatever its type mask is. For
			// example, the list {0, 5} accepts a project with Id 0.
			if (Array.FindIndex(this.projectIDs,
				delegate(int n)
				{
					if (n == pi.Id && n == 0)
					{
						return true;
					}
					return false;
				}) >= 0)
			{
				//common check
				return true;
			}

			// Any other project needs both a matching type mask and an ID that matches exactly or
			// falls in the custom range. For example, the list {ProjectIdStart} accepts
			// ProjectIdStart + 3 when the mask matches.
			if (IsSupportedProjectType(pi.ProjectTypeMask) &&
				Array.FindIndex(this.projectIDs,
				delegate(int n)
				{
					if (n != pi.Id || n != 0)
					{
						if (n == pi.Id)
						{
							return true;
						}
						return IsCustomProjectId(n, pi.Id);
					}
					return true;
				}) >= 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The copy shares the template's ID and mask arrays; it does not clone them.
		/// </summary>
		public EventInfo(EventInfo templateEvent, int eventId)
		{
			this.projectIDs = templateEvent.projectIDs;
			this.acceptableTypeMasks = templateEvent.acceptableTypeMasks;
			this.IconFile = templateEvent.IconFile;
			this.Name = templateEvent.Name;
			this.ShowMask = templateEvent.ShowMask;
			this.DefaultProjectId = templateEvent.DefaultProjectId;
			this.Id = eventId;
		}

		public string Name
		{
			get;
			private set;
		}

		public string IconFile
		{
			get;
			private set;
		}

		public int Id
		{
			get;
			private set;
		}

		public int ShowMask
		{
			get;
			private set;
		}

		/// <summary>
		/// Yields nothing when no ID array was given.
		/// </summary>
		public IEnumerable<int> SupportedProjectIds
		{
			get
			{
				if (this.projectIDs != null)
				{
					foreach (int id in this.projectIDs)
					{
						yield return id;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the other properties, DefaultProjectId can be set from outside the class.
		/// </summary>
		public int DefaultProjectId
		{
			get;
			set;
		}
	}
}
