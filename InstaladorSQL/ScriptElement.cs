/*
 * One <script> entry: the path of a SQL file, relative to the executable's folder or absolute.
 */
using System.Configuration;

namespace InstaladorSQL
{
    public class ScriptElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }
}
