/*
 * Gathers attribute values for a policy decision from two sources: attributes supplied with the
 * current request, and AttributeHandler objects registered per section. Request attributes live in
 * a thread data slot, so each thread sees only the RequestAttributes it set, while the four
 * handler lists and the SubjectHandler are shared by every caller of the instance. The
 * RequestAttributes setter must run on the same thread before GetAttributeIds or
 * GetAttributeValues, which read the slot back. Lookups return request values first, then handler
 * values in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class EvaluationContext
    {
        private SubjectHandler subjectHandler;
        List<AttributeHandler> subjectHandlers = new List<AttributeHandler>();
        List<AttributeHandler> resourceHandlers = new List<AttributeHandler>();
        List<AttributeHandler> actionHandlers = new List<AttributeHandler>();
        List<AttributeHandler> environmentHandlers = new List<AttributeHandler>();
        /// <summary>
        /// An unnamed slot is allocated per instance, so two EvaluationContext objects never see
        /// each other's request data, even on the same thread.
        /// </summary>
        LocalDataStoreSlot threadRequest;

        /// <summary>
        /// Selects which request dictionary and which handler list a call works on.
        /// </summary>
        public enum Section { Subject, Resource, Action, Environment };

        public EvaluationContext()
        {
            threadRequest = Thread.AllocateDataSlot();
        }

        public SubjectHandler SubjectHandler
        {
            get { return subjectHandler; }
            set { subjectHandler = value; }
        }

        public RequestAttributes RequestAttributes
        {
            // Write-only: the value is stored for the calling thread alone and stays there until
            // replaced, so a reused thread keeps the previous request's attributes unless this is
            // set again.
            set { Thread.SetData(threadRequest, value); }
        }

        public void AddAttributeHandler(Section section, AttributeHandler handler)
        {
            // Handlers are appended, so registration order is the order in which their ids and
            // values are later returned; the same handler may be added more than once.
            switch (section)
            {
                case Section.Subject:
                    subjectHandlers.Add(handler);
                    break;
                case Section.Resource:
                    resourceHandlers.Add(handler);
                    break;
                case Section.Action:
                    actionHandlers.Add(handler);
                    break;
                case Section.Environment:
                    environmentHandlers.Add(handler);
                    break;
            }
        }

        public String[] GetAttributeIds(Section section)
        {
            List<String> ids = new List<String>();
            AttributeHandler[] handlers = null;

            // Ids from the request come first, then each handler's ids; duplicates are kept, so an
            // id present in both places appears twice.
            switch (section)
            {
                case Section.Subject:
                    ids.AddRange(((RequestAttributes)Thread.GetData(threadRequest)).SubjectAttributes.Keys);
                    // ToArray takes a snapshot, so the loop below iterates a copy rather than the
                    // live list.
                    handlers = subjectHandlers.ToArray();
                    break;
                case Section.Resource:
                    ids.AddRange(((RequestAttributes)Thread.GetData(threadRequest)).ResourceAttributes.Keys);
                    handlers = resourceHandlers.ToArray();
                    break;
                case Section.Action:
                    ids.AddRange(((RequestAttributes)Thread.GetData(threadRequest)).ActionAttributes.Keys);
                    handlers = actionHandlers.ToArray();
                    break;
                case Section.Environment:
                    ids.AddRange(((RequestAttributes)Thread.GetData(threadRequest)).EnvironmentAttributes.Keys);
                    handlers = environmentHandlers.ToArray();
                    break;
            }

            foreach (AttributeHandler handler in handlers)
            {
                ids.AddRange(handler.GetAttributeIds());
            }

            return ids.ToArray();
        }

        public Object[] GetAttributeValues(Section section, String attributeId)
        {
            List<Object> values = new List<Object>();
         
            switch (section)
            {
                case Section.Subject:
                    // Example: SubjectAttributes holding role=admin, plus one subject handler
                    // whose ids include role and which returns auditor, yields admin then auditor;
                    // when the request has the id, its value is always first.
                    if (((RequestAttributes)Thread.GetData(threadRequest)).SubjectAttributes.ContainsKey(attributeId))
                    {
                        values.Add(((RequestAttributes)Thread.GetData(threadRequest)).SubjectAttributes[attributeId]);

                    }
                    values.AddRange(getAttributesFromHandlers(section, attributeId));
                    break;
                case Section.Resource:
                    if (((RequestAttributes)Thread.GetData(threadRequest)).ResourceAttributes.ContainsKey(attributeId))
                    {
                        values.Add(((RequestAttributes)Thread.GetData(threadRequest)).ResourceAttributes[attributeId]);
                    }
                    values.AddRange(getAttributesFromHandlers(section, attributeId));
                    break;
                case Section.Action:
                    if (((RequestAttributes)Thread.GetData(threadRequest)).ActionAttributes.ContainsKey(attributeId))
                    {
                        values.Add(((RequestAttributes)Thread.GetData(threadRequest)).ActionAttributes[attributeId]);
                    }
                    values.AddRange(getAttributesFromHandlers(section, attributeId));
                    break;
                case Section.Environment:
                    if (((RequestAttributes)Thread.GetData(threadRequest)).EnvironmentAttributes.ContainsKey(attributeId))
                    {
                        values.Add(((RequestAttributes)Thread.GetData(threadRequest)).EnvironmentAttributes[attributeId]);
                    }
                    values.AddRange(getAttributesFromHandlers(section, attributeId));
                    break;
            }

            return values.ToArray();
        }

        /// <summary>
        /// Queries only the handlers whose GetAttributeIds list contains attributeId, passing this
        /// context so that a handler can look up other attributes while computing its own.
        /// </summary>
        private Object[] getAttributesFromHandlers(Section section, String attributeId)
        {
            List<Object> values = new List<Object>();
            AttributeHandler[] handlers = null;
            Object[] attValues;
            
            switch (section)
            {
                case Section.Subject:
                    handlers = subjectHandlers.ToArray();
                    break;
                case Section.Resource:
                    handlers = resourceHandlers.ToArray();
                    break;
                case Section.Action:
                    handlers = actionHandlers.ToArray();
                    break;
                case Section.Environment:
                    handlers = environmentHandlers.ToArray();
                    break;
            }
            foreach (AttributeHandler handler in handlers)
            {
                // GetAttributeIds is called again on every lookup, so each handler's id list is
                // read fresh each time.
                if (handler.GetAttributeIds().Contains(attributeId))
                {
                    // A handler that throws or returns null contributes nothing, and the remaining
                    // handlers are still queried.
                    try
                    {
                        attValues = handler.GetAttributeValues(attributeId, this);
                        if (attValues != null)
                            values.AddRange(attValues);
                    }
                    catch (Exception)
                    {
                        // don't do anything with this, assume it just failed
                    }
                }
            }

            return values.ToArray();
        }
    }
}
