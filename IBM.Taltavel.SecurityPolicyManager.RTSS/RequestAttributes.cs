/*
 * Holds four separate attribute maps, one per section. Each getter returns the live dictionary, so
 * callers fill and read it in place and every holder of this object sees the same entries.
 */
using System;
using System.Collections.Generic;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    /// <summary>
    /// The attributes of one request, by section, keyed by attribute id. A value is a String or
    /// a Uri.
    /// </summary>
    public class RequestAttributes
    {
        /// <summary>
        /// Keys use the default case-sensitive ordinal comparison. Add throws when an id is already
        /// present, while assigning through the indexer replaces the value.
        /// </summary>
        private Dictionary<String, Object> subjectAttributes = new Dictionary<String, Object>();
        private Dictionary<String, Object> resourceAttributes = new Dictionary<String, Object>();
        private Dictionary<String, Object> actionAttributes = new Dictionary<String, Object>();
        private Dictionary<String, Object> environmentAttributes = new Dictionary<String, Object>();

        public Dictionary<String, Object> SubjectAttributes
        {
            get { return subjectAttributes; }
        }

        public Dictionary<String, Object> ResourceAttributes
        {
            get { return resourceAttributes; }
        }

        public Dictionary<String, Object> ActionAttributes
        {
            get { return actionAttributes; }
        }

        public Dictionary<String, Object> EnvironmentAttributes
        {
            get { return environmentAttributes; }
        }
    }
}
