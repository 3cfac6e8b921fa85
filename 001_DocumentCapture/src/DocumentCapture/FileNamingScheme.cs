/*
 * Holds an ordered list of naming-scheme items and turns it into a relative path by joining each
 * item's escaped text, adding a separator after folder items. It saves the list to an INI file as
 * an item count plus one numbered section per item holding its TypeId. To rebuild, it looks up
 * each TypeId among static prototype items, creates a fresh instance of the matching class and
 * lets that item load its own keys. The copy constructor and Clone both clone every item, so
 * copies are deep.
 */
namespace DocumentCapture
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    public class FileNamingScheme : ICloneable
    {
        private const string SaveKey = "File Naming Scheme";

        /// <summary>
        /// Shared by all instances and filled once by InitPrototype. It is used only to map a
        /// TypeId to a class.
        /// </summary>
        private static List<INamingSchemeItem> itemPrototypes;
        private readonly List<INamingSchemeItem> items = new List<INamingSchemeItem>();

        public int Count
        {
            get { return items.Count; }
        }

        public FileNamingScheme()
        {
            InitPrototype();
        }

        /// <summary>
        /// This constructor does not fill the prototypes; Create fills them lazily when needed.
        /// </summary>
        public FileNamingScheme(FileNamingScheme fileNamingScheme)
        {
            foreach (INamingSchemeItem schemeItem in fileNamingScheme.items)
            {
                items.Add((INamingSchemeItem)schemeItem.Clone());
            }
        }

        public void Add(INamingSchemeItem item)
        {
            items.Add(item);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            int index = 0;
            INamingSchemeItem lastItem = null;
            foreach (INamingSchemeItem item in items)
            {
                // Characters invalid in file names, path separators included, become underscores.
                // An item's text therefore never adds a folder level; only IsDirectory does.
                string s = PathUtility.CreateEscapedFileName(item.ToString());

                // An underscore follows a non-folder date-time item. A date-time text "A" followed
                // by "001" gives "A_001", but if "A" is a folder item the result is "A" plus a
                // separator plus "001".
                if (lastItem != null && !lastItem.IsDirectory && lastItem is DateTimeCharacterNamingItem && index > 0)
                {
                    result.Append("_");
                }

                result.Append(s);

                if (item.IsDirectory)
                    result.Append(Path.DirectorySeparatorChar);

                lastItem = item;
                index++;
            }

            return result.ToString();
        }

        public virtual void SetPageIndex(int index)
        {
        }

        private static void InitPrototype()
        {
            if (itemPrototypes == null)
            {
                itemPrototypes = new List<INamingSchemeItem>();
                // Create only uses a prototype's type, so the date given here has no effect on
                // created items.
                itemPrototypes.Add(new DateTimeCharacterNamingItem(DateTime.Now));
                itemPrototypes.Add(new FixedStringCharacterNamingItem(false));
                itemPrototypes.Add(new CounterCharacterNamingItem(3, 1));
                itemPrototypes.Add(new BarcodeCharacterNamingItem());
                itemPrototypes.Add(new OcrCharacterNamingItem());
            }
        }

        public void Save(string fileName)
        {
            IniDocument body = new IniDocument();
            body.Load(fileName);
            body.SetValueAsInt(SaveKey, "ItemCount", items.Count);

            // Sections are numbered from 0, so three items give "FileName.Item0" to
            // "FileName.Item2"; the invariant culture keeps the digits plain. TypeId and IsFolder
            // are written after the item's own Save, so the keys Load depends on are present.
            for (int i = 0; i < items.Count; i++)
            {
                string sectionKey = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                INamingSchemeItem item = items[i];
                item.Save(body, sectionKey);
                body.SetValueAsString(sectionKey, "TypeId", item.TypeId.ToString());
                body.SetValueAsInt(sectionKey, "IsFolder", item.IsDirectory ? 1 : 0);
            }

            body.Save(fileName);
        }

        /// <summary>
        /// Uses the same layout as Save(string), but the count goes to parentSection + ".File
        /// Naming Scheme" and items go to parentSection + ".FileName.ItemN".
        /// </summary>
        internal void Save(string file, string parentSection)
        {
            IniDocument body = new IniDocument();
            body.Load(file);
            string sectionKey = parentSection + "." + SaveKey;
            body.SetValueAsInt(sectionKey, "ItemCount", items.Count);

            for (int i = 0; i < items.Count; i++)
            {
                string itemSectionKey = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                INamingSchemeItem item = items[i];
                item.Save(body, itemSectionKey);
                body.SetValueAsString(itemSectionKey, "TypeId", item.TypeId.ToString());
                body.SetValueAsInt(itemSectionKey, "IsFolder", item.IsDirectory ? 1 : 0);
            }

            body.Save(file);
        }

        public void Load(string fileName)
        {
            IniDocument body = new IniDocument();
            body.Load(fileName);
            // A missing count gives 0 and an empty list. Sections with an empty or unknown TypeId
            // are skipped, so the list can be shorter than the stored count. A malformed TypeId
            // string makes the Guid constructor throw.
            int n = body.GetValueAsInt(SaveKey, "ItemCount", 0);
            items.Clear();
            for (int i = 0; i < n; i++)
            {
                string sectionKey = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                Guid typeId = new Guid(body.GetValueAsString(sectionKey, "TypeId", Guid.Empty.ToString()));
                if (typeId != Guid.Empty)
                {
                    INamingSchemeItem item = Create(typeId);
                    if (item != null)
                    {
                        item.Load(body, sectionKey);
                        items.Add(item);
                    }
                }
            }
        }

        internal void Load(string fileName, string parentSection)
        {
            IniDocument body = new IniDocument();
            body.Load(fileName);
            string sectionKey = parentSection + "." + SaveKey;
            // Reads back exactly the layout written by Save(file, parentSection), with the same
            // skipping rules.
            int n = body.GetValueAsInt(sectionKey, "ItemCount", 0);
            items.Clear();
            for (int i = 0; i < n; i++)
            {
                string itemSectionKey = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                Guid typeId = new Guid(body.GetValueAsString(itemSectionKey, "TypeId", Guid.Empty.ToString()));
                if (typeId != Guid.Empty)
                {
                    INamingSchemeItem item = Create(typeId);
                    if (item != null)
                    {
                        item.Load(body, itemSectionKey);
                        items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new default-state instance of the prototype class whose TypeId matches, or
        /// null if none matches. Activator.CreateInstance needs a public parameterless constructor
        /// on that class.
        /// </summary>
        public static INamingSchemeItem Create(Guid typeId)
        {
            if (itemPrototypes == null)
            {
                InitPrototype();
            }

            foreach (INamingSchemeItem item in itemPrototypes)
            {
                if (item.TypeId == typeId)
                {
                    return (INamingSchemeItem)Activator.CreateInstance(item.GetType());
                }
            }

            return null;
        }

        public INamingSchemeItem GetItem(int i)
        {
            if (i >= 0 && i < items.Count)
            {
                return items[i];
            }
            // An out-of-range index throws instead of returning null.
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Returns the first item with that TypeId, or null; if there are duplicates, later ones
        /// are not reachable here.
        /// </summary>
        public INamingSchemeItem GetItem(Guid typeId)
        {
            foreach (INamingSchemeItem item in items)
            {
                if (item.TypeId == typeId)
                {
                    return item;
                }
            }

            return null;
        }

        public virtual object Clone()
        {
            // The default constructor also makes sure the prototypes exist.
            FileNamingScheme clone = new FileNamingScheme();
            foreach (INamingSchemeItem item in items)
            {
                clone.items.Add((INamingSchemeItem)item.Clone());
            }
            return clone;
        }
    }
}
