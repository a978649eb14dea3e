// Stand-in for SharePoint's site object model (Microsoft.SharePoint): sites, webs, lists, items,
// files and forms read from the farm file, event receiver registrations kept in it, the request
// context, feature and item event receivers, and elevated code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly XElement Element;

        internal SPSite(SPWebApplication webApplication, XElement element)
        {
            WebApplication = webApplication;
            Element = element;
        }

        /// <summary>The site collection holding the URL; throws when no site collection does.</summary>
        public SPSite(string requestUrl)
        {
            SPWebApplication app = SPFarm.Local.GetWebApplication(new Uri(requestUrl));
            XElement site = app == null ? null : app.Element.Elements("Site")
                .Where(s => SPFarm.UrlStarts(requestUrl, (string)s.Attribute("Url")))
                .OrderByDescending(s => ((string)s.Attribute("Url")).Length).FirstOrDefault();
            if (site == null)
            {
                throw new System.IO.FileNotFoundException("No site collection holds " + requestUrl);
            }
            WebApplication = app;
            Element = site;
        }

        public SPWebApplication WebApplication { get; private set; }
        public Guid ID { get { return (Guid)Element.Attribute("Id"); } }
        public string Url { get { return ((string)Element.Attribute("Url")).TrimEnd('/'); } }

        public IEnumerable<SPWeb> AllWebs
        {
            get { return Element.Descendants("Web").Select(w => new SPWeb(this, w)).ToList(); }
        }

        /// <summary>The deepest web of this site collection whose URL starts the given URL.</summary>
        public SPWeb OpenWeb(string url)
        {
            return AllWebs.Where(w => SPFarm.UrlStarts(url, w.Url)).OrderByDescending(w => w.Url.Length).First();
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas SharePoint's SPSite releases its unmanaged
        /// resources here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement Element;

        internal SPWeb(SPSite site, XElement element)
        {
            Site = site;
            Element = element;
        }

        public SPSite Site { get; private set; }
        public Guid ID { get { return (Guid)Element.Attribute("Id"); } }
        public string Title { get { return (string)Element.Attribute("Title"); } }
        public string Url { get { return ((string)Element.Attribute("Url")).TrimEnd('/'); } }

        public SPListCollection Lists
        {
            get { return new SPListCollection(Element.Elements("List").Select(l => new SPList(this, l)).ToList()); }
        }

        public SPEventReceiverDefinitionCollection EventReceivers
        {
            get { return new SPEventReceiverDefinitionCollection(Element); }
        }

        /// <summary>The file at the URL (absolute, or relative to this web); Exists is false when no item has it.</summary>
        public SPFile GetFile(string url)
        {
            string relative = Uri.UnescapeDataString(url);
            if (SPFarm.UrlStarts(relative, Url))
            {
                relative = relative.Substring(Url.Length);
            }
            relative = relative.Split('?')[0].Trim('/');
            SPListItem item = Lists.SelectMany(l => l.Items).FirstOrDefault(i => string.Equals(i.Url, relative, StringComparison.OrdinalIgnoreCase));
            return new SPFile(item);
        }

        /// <summary>Saves the web's event receiver registrations.</summary>
        public void Update()
        {
            Site.WebApplication.Farm.Save();
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas SharePoint's SPWeb releases its unmanaged
        /// resources here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPListCollection : ReadOnlyCollection<SPList>
    {
        internal SPListCollection(IList<SPList> lists) : base(lists)
        {
        }

        public SPList this[Guid id]
        {
            get { return this.First(l => l.ID == id); }
        }

        public SPList this[string title]
        {
            get { return this.First(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class SPList
    {
        internal readonly XElement Element;

        internal SPList(SPWeb web, XElement element)
        {
            ParentWeb = web;
            Element = element;
        }

        public SPWeb ParentWeb { get; private set; }
        public Guid ID { get { return (Guid)Element.Attribute("Id"); } }
        public string Title { get { return (string)Element.Attribute("Title"); } }
        public bool Hidden { get { return (bool?)Element.Attribute("Hidden") ?? false; } }

        public SPFormCollection Forms
        {
            get
            {
                return new SPFormCollection(Element.Elements("Form").Select(f => new SPForm(
                    (string)f.Attribute("Url"), (PAGETYPE)Enum.Parse(typeof(PAGETYPE), (string)f.Attribute("Type")))).ToList());
            }
        }

        public IEnumerable<SPListItem> Items
        {
            get { return Element.Elements("Item").Select(i => new SPListItem(this, i)).ToList(); }
        }
    }

    public class SPFormCollection : ReadOnlyCollection<SPForm>
    {
        internal SPFormCollection(IList<SPForm> forms) : base(forms)
        {
        }
    }

    public class SPForm
    {
        internal SPForm(string url, PAGETYPE type)
        {
            Url = url;
            Type = type;
        }

        /// <summary>The form page's URL relative to its web, e.g. Documents/Forms/EditForm.aspx.</summary>
        public string Url { get; private set; }
        public PAGETYPE Type { get; private set; }
    }

    public enum PAGETYPE
    {
        PAGE_DEFAULTVIEW,
        PAGE_NORMALVIEW,
        PAGE_DIALOGVIEW,
        PAGE_VIEW,
        PAGE_DISPLAYFORM,
        PAGE_DISPLAYFORMDIALOG,
        PAGE_EDITFORM,
        PAGE_EDITFORMDIALOG,
        PAGE_NEWFORM,
        PAGE_NEWFORMDIALOG,
    }

    public abstract class SPItem
    {
        public abstract int ID { get; }
    }

    public class SPListItem : SPItem
    {
        private readonly XElement element;

        internal SPListItem(SPList list, XElement element)
        {
            ParentList = list;
            this.element = element;
        }

        public SPList ParentList { get; private set; }
        public override int ID { get { return (int)element.Attribute("Id"); } }
        public Guid UniqueId { get { return (Guid)element.Attribute("UniqueId"); } }
        public string Name { get { return (string)element.Attribute("Name"); } }
        /// <summary>The item's URL relative to its web, e.g. Documents/report.txt.</summary>
        public string Url { get { return (string)element.Attribute("Url"); } }
    }

    public class SPFile
    {
        internal SPFile(SPListItem item)
        {
            Item = item;
        }

        public bool Exists { get { return Item != null; } }
        public SPListItem Item { get; private set; }
        public string Name { get { return Item.Name; } }
    }

    /// <summary>
    /// The SharePoint objects of a request. It is made by GetContext; until then, as at
    /// AuthorizeRequest, Current is null.
    /// </summary>
    public class SPContext
    {
        private const string KEY = "Microsoft.SharePoint.SPContext";

        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : HttpContext.Current.Items[KEY] as SPContext; }
        }

        /// <summary>Resolves site, web, list (from its forms or a List query), and item (an ID query) from the request URL.</summary>
        public static SPContext GetContext(HttpContext context)
        {
            SPContext current = context.Items[KEY] as SPContext;
            if (current == null)
            {
                current = new SPContext();
                string url = context.Request.Url.GetLeftPart(UriPartial.Path);
                current.Site = new SPSite(url);
                current.Web = current.Site.OpenWeb(url);
                string page = Uri.UnescapeDataString(url.Substring(current.Web.Url.Length)).Trim('/');
                string listId = context.Request.QueryString["List"];
                current.List = current.Web.Lists.FirstOrDefault(l =>
                    l.Forms.Any(f => string.Equals(f.Url, page, StringComparison.OrdinalIgnoreCase))
                    || (listId != null && string.Equals(listId.Trim('{', '}'), l.ID.ToString(), StringComparison.OrdinalIgnoreCase)));
                int id;
                if (current.List != null && int.TryParse(context.Request.QueryString["ID"], out id))
                {
                    current.ListItem = current.List.Items.FirstOrDefault(i => i.ID == id);
                }
                context.Items[KEY] = current;
            }
            return current;
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public SPListItem ListItem { get; private set; }
        public SPItem Item { get { return ListItem; } }
        public string ListItemDisplayName { get { return ListItem == null ? null : ListItem.Name; } }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code; this host has no lesser identity to raise it from.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // The delegate runs under the caller's own identity, whereas SharePoint runs it as the
            // application pool account. Code that depends on the raised identity therefore sees no
            // change here.
            secureCode();
        }
    }

    public class SPFeature
    {
        public SPFeature(object parent)
        {
            Parent = parent;
        }

        public object Parent { get; private set; }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    public enum SPEventReceiverType
    {
        ItemAdding,
        ItemUpdating,
        ItemDeleting,
        ItemCheckingIn,
        ItemCheckingOut,
        ItemUncheckingOut,
        ItemAttachmentAdding,
        ItemAttachmentDeleting,
        ItemFileMoving,
    }

    public enum SPEventReceiverStatus
    {
        Continue,
        CancelNoError,
        CancelWithError,
    }

    public class SPEventReceiverDefinition
    {
        private readonly XElement element;

        internal SPEventReceiverDefinition(XElement element)
        {
            this.element = element;
        }

        public Guid Id { get { return (Guid)element.Attribute("Id"); } }
        public SPEventReceiverType Type { get { return (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), (string)element.Attribute("Type")); } }
        public string Assembly { get { return (string)element.Attribute("Assembly"); } }
        public string Class { get { return (string)element.Attribute("Class"); } }

        /// <summary>Removes the registration; the web's Update saves it.</summary>
        public void Delete()
        {
            element.Remove();
        }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        private readonly XElement web;

        internal SPEventReceiverDefinitionCollection(XElement web)
        {
            this.web = web;
        }

        public int Count { get { return web.Elements("EventReceiver").Count(); } }

        public SPEventReceiverDefinition this[Guid id]
        {
            get { return this.First(d => d.Id == id); }
        }

        /// <summary>Registers a receiver; the web's Update saves it.</summary>
        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            web.Add(new XElement("EventReceiver", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Type", receiverType),
                new XAttribute("Assembly", assembly), new XAttribute("Class", className)));
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator()
        {
            return web.Elements("EventReceiver").Select(e => new SPEventReceiverDefinition(e)).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPItemEventProperties
    {
        private readonly SPWeb web;

        public SPItemEventProperties(SPWeb web, SPList list, SPListItem item, SPEventReceiverType eventType, string userLoginName)
        {
            this.web = web;
            WebUrl = web.Url;
            SiteId = web.Site.ID;
            ListId = list.ID;
            ListTitle = list.Title;
            ListItem = item;
            BeforeUrl = item == null ? null : item.Url;
            EventType = eventType;
            UserLoginName = userLoginName;
        }

        public string WebUrl { get; private set; }
        public string BeforeUrl { get; private set; }
        public Guid SiteId { get; private set; }
        public Guid ListId { get; private set; }
        public string ListTitle { get; private set; }
        public SPListItem ListItem { get; private set; }
        public SPEventReceiverType EventType { get; private set; }
        public string UserLoginName { get; private set; }
        public SPEventReceiverStatus Status { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>Setting it cancels the event with an error, as CancelWithError does.</summary>
        public bool Cancel
        {
            get { return Status != SPEventReceiverStatus.Continue; }
            set { Status = value ? SPEventReceiverStatus.CancelWithError : SPEventReceiverStatus.Continue; }
        }

        public SPWeb OpenWeb()
        {
            return web.Site.OpenWeb(web.Url);
        }
    }

    public abstract class SPItemEventReceiver
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemCheckingIn(SPItemEventProperties properties) { }
        public virtual void ItemCheckingOut(SPItemEventProperties properties) { }
        public virtual void ItemUncheckingOut(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdding(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleting(SPItemEventProperties properties) { }
        public virtual void ItemFileMoving(SPItemEventProperties properties) { }
    }
}
