/*
 * Maps the "instaladorSql" configuration section read by Program.Main: the entity whose connection
 * data is looked up, the ordered list of scripts to run, and an optional numbered-update block.
 */
using System.Configuration;
namespace InstaladorSQL
{
    public class ConfiguracionInstaladorSql : ConfigurationSection
    {
        [ConfigurationProperty("entidad", IsRequired = true)]
        public string Entidad
        {
            get { return (string)this["entidad"]; }
            set { this["entidad"] = value; }
        }
        [ConfigurationProperty("scripts", IsRequired = true)]
        public ScriptCollection Scripts
        {
            get { return (ScriptCollection)this["scripts"]; }
        }
        [ConfigurationProperty("update", IsRequired = false)]
        public UpdateElement Update
        {
            get { return (UpdateElement)this["update"]; }
        }
    }
}
