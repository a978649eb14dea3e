/*
 * Defines the WindowsLocal element, which carries no attributes or children.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class WindowsLocalSubjectHandlerElement: ConfigurationElement
    {
        
    }
}
