/*
 * Wraps a file name for the IFileInfo interface and keeps optional string properties in a
 * dictionary created on the first SetProperty.
 */
using Mivolix.Action;

namespace DocumentCaptureCore
{
    public class TargetFileInfo : IFileInfo
    {
        private readonly string fileName;
        private System.Collections.Generic.Dictionary<string, object> propDict;
        public TargetFileInfo(string file)
        {
            this.fileName = file;
        }

        #region IFileInfo

        public string FileName
        {
            get { return this.fileName; }
        }

        #endregion

        #region IRawFileInfo

        /// <summary>
        /// Returns null for an unknown name, or for any name before a property has been set.
        /// </summary>
        public object GetProperty(string name)
        {
            if (this.propDict != null && this.propDict.ContainsKey(name))
            {
                return this.propDict[name];
            }
            return null;
        }

        #endregion

        public void SetProperty(string key, string value)
        {
            if (this.propDict == null)
            {
                this.propDict = new System.Collections.Generic.Dictionary<string,object>();
            }
            // Setting an existing key replaces its value.
            this.propDict[key] = value;
        }
    }
}
