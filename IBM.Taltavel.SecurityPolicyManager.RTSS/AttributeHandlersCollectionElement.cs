/*
 * Lets the AttributeHandlers configuration element hold a list of AttributeHandlerElement entries:
 * the configuration system calls CreateNewElement for each child entry it reads, and GetElementKey
 * to identify that entry within the collection.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    /// <summary>
    /// Represents the &lt;AttributeHandlers&gt; element.
    /// </summary>
    public class AttributeHandlersCollectionElement : ConfigurationElementCollection
    {
        /// <summary>
        /// Create a new &lt;addHandler&gt; element.
        /// </summary>
        /// <returns>A new AttributeHandlerElement.</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new AttributeHandlerElement();
        }
        /// <summary>
        /// Return the name of the specified element.
        /// </summary>
        /// <param name="element">
        /// The element for which the name is to be returned.
        /// </param>
        /// <returns>The element's name value.</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the key the collection uses to look up and remove entries.
            return ((AttributeHandlerElement)element).Name;
        }


    }
}
