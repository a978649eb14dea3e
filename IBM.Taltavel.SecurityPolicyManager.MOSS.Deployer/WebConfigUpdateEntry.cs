using System;
using Microsoft.SharePoint.Administration;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer
{
    /// <summary>
    /// Describes a single modification to be applied to a web.config file.
    /// </summary>
    class WebConfigUpdateEntry
    {
        /// <summary>
        /// Immutable once constructed. Only read-only properties expose the values.
        /// </summary>
        private string name;
        private string path;
        private string value;
        private SPWebConfigModification.SPWebConfigModificationType type;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">the name of the modification</param>
        /// <param name="path">the path of the node to modify</param>
        /// <param name="value">the value to write</param>
        /// <param name="type">the type of the modification</param>
        public WebConfigUpdateEntry(string name, string path, string value, SPWebConfigModification.SPWebConfigModificationType type)
        {
            this.name = name;
            this.path = path;
            this.value = value;
            this.type = type;
        }

        public string Name
        {
            get { return name; }
        }

        public string Path
        {
            get { return path; }
        }

        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// The modification type tells SharePoint how Path and Value are applied to web.config.
        /// </summary>
        public SPWebConfigModification.SPWebConfigModificationType Type
        {
            get { return type; }
        }
    }
}
