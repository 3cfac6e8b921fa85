/*
 * Names each page file after the DisplayName property of the reader at the current page index. A
 * three-digit counter suffix is added when the scheme holds a counter item, and the result is
 * cleaned with ProjectUtility.GetValidFileName. SetPageIndex selects which added reader ToString
 * uses.
 */
using System.Collections.Generic;
using Mivolix.Imaging.IO;
using System.Globalization;

namespace DocumentCapture
{
    class FileNamingScheme2 : FileNamingScheme
    {
        List<IImageReader> files = new List<IImageReader>();
        int index = 0;
        CounterCharacterNamingItem counter = null;

        public void AddFile(IImageReader file)
        {
            files.Add(file);
        }

        public override string ToString()
        {
            try
            {
                string name = (string)files[index].GetProperty("DisplayName");

                // The first counter item among the scheme's items is cached on first use and
                // reused by later calls.
                if (counter == null)
                {
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (this.GetItem(i) is CounterCharacterNamingItem)
                        {
                            counter = (CounterCharacterNamingItem)this.GetItem(i);
                            break;
                        }
                    }
                }
                if (counter != null)
                {
                    // For example, DisplayName "scan" with counter 7 gives "scan_007"; the
                    // invariant culture keeps the digits fixed.
                    name = name + "_" + counter.Counter.ToString("D3", CultureInfo.InvariantCulture);
                }

                name = ProjectUtility.GetValidFileName(name);
                
                return name;
            }
            catch
            { }
            // Any failure, such as an index past the added files or a non-string property, falls
            // back to "img".
            return "img";
        }

        public override void SetPageIndex(int index)
        {
            this.index = index;

        }

        public override object Clone()
        {
            // The copy shares the same reader objects and page index, but not the cached counter
            // item.
            FileNamingScheme2 naming = new FileNamingScheme2();

            naming.index = index;
            foreach (IImageReader reader in files)
            {
                naming.AddFile(reader);
            }
            return naming;
        }
    }
}
