/*
 * Holds the <script> entries of the section, creating a ScriptElement for each and keying them by
 * path; Main enumerates them in order.
 */
using System.Configuration;

namespace InstaladorSQL
{
    [ConfigurationCollection(typeof(ScriptElement), AddItemName = "script", CollectionType = ConfigurationElementCollectionType.BasicMapAlternate)]
    public class ScriptCollection : ConfigurationElementCollection
    {
        public ScriptElement this[int index]
        {
            get
            {
                return BaseGet(index) as ScriptElement;
            }
            set
            {
                // Setting an index replaces any element there by removing it and inserting the new
                // one at the same position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ScriptElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ScriptElement)element).Path;
        }
    }
}
