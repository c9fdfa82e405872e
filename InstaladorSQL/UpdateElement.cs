/*
 * Settings for numbered updates: the folder of numbered script files, the property key read from
 * the version table, and an optional database name used for that query and for the scripts.
 */
using System.Configuration;

namespace InstaladorSQL
{
    public class UpdateElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
        [ConfigurationProperty("valor", IsRequired = true)]
        public string Valor
        {
            get { return (string)this["valor"]; }
            set { this["valor"] = value; }
        }
        [ConfigurationProperty("baseDatos", IsRequired = false)]
        public string BaseDatos
        {
            get { return (string)this["baseDatos"]; }
            set { this["baseDatos"] = value; }

        }
    }
}
