/*
 * Defines the SubjectHandler element as a container of five optional child elements, one per kind
 * of subject handler: WindowsLocal, ActiveDirectory, RolePrincipal, HTTPHeader and Custom. Nothing
 * here requires that exactly one be present or chooses between them; that choice belongs to
 * whatever reads the section. Because these are nested elements, each getter returns an element
 * object even when the child is missing from the file, so presence is checked through
 * ElementInformation.IsPresent rather than against null.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class SubjectHandlerElement: ConfigurationElement
    {
        /// <summary>
        /// Get or set the &lt;WindowsLocal&gt; element.
        /// </summary>
        [ConfigurationProperty("WindowsLocal", IsRequired = false)]
        public WindowsLocalSubjectHandlerElement WindowsSubject
        {
            get
            {
                // The C# property is WindowsSubject, but the XML element and the indexer key are
                // WindowsLocal; the key must stay equal to the ConfigurationProperty name.
                return (WindowsLocalSubjectHandlerElement)this["WindowsLocal"];
            }
            set
            {
                this["WindowsLocal"] = value;
            }
        }
        /// <summary>
        /// Get or set the &lt;ActiveDirectory&gt; element.
        /// </summary>
        [ConfigurationProperty("ActiveDirectory", IsRequired = false)]
        public ActiveDirectorySubjectHandlerElement ActiveDirectory
        {
            get
            {
                return (ActiveDirectorySubjectHandlerElement)this["ActiveDirectory"];
            }
            set
            {
                this["ActiveDirectory"] = value;
            }
        }

        /// <summary>
        /// Get or set the &lt;RolePrincipal&gt; element.
        /// </summary>
        [ConfigurationProperty("RolePrincipal", IsRequired = false)]
        public RolePrincipalSubjectHandlerElement RolePrincipal
        {
            get
            {
                return (RolePrincipalSubjectHandlerElement)this["RolePrincipal"];
            }
            set
            {
                this["RolePrincipal"] = value;
            }
        }

        /// <summary>
        /// Get or set the &lt;HTTPHeader&gt; element.
        /// </summary>
        [ConfigurationProperty("HTTPHeader", IsRequired = false)]
        public HTTPHeaderSubjectHandlerElement HTTPHeader
        {
            get
            {
                return (HTTPHeaderSubjectHandlerElement)this["HTTPHeader"];
            }
            set
            {
                this["HTTPHeader"] = value;
            }
        }

        /// <summary>
        /// Get or set the &lt;Custom&gt; element.
        /// </summary>
        [ConfigurationProperty("Custom", IsRequired = false)]
        public CustomSubjectHandlerElement Custom
        {
            get
            {
                // The Custom child's AssemblyName is required, so an empty Custom element fails
                // loading even though the child itself is optional.
                return (CustomSubjectHandlerElement)this["Custom"];
            }
            set
            {
                this["Custom"] = value;
            }
        }

    }
}
