// Stand-in for SharePoint's administration page controls (Microsoft.SharePoint.WebControls).
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>Base of the administration pages; one that requires a site administrator refuses remote callers.</summary>
    public class LayoutsPageBase : System.Web.UI.Page
    {
        protected virtual bool RequireSiteAdministrator
        {
            get { return false; }
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // Refuses with 403 any request not made from the local machine whenever
            // RequireSiteAdministrator is true, and checks nothing else; SharePoint's own
            // LayoutsPageBase instead checks that the current user is an administrator of the site
            // collection, whichever machine the request comes from.
            if (RequireSiteAdministrator && !Request.IsLocal)
            {
                Response.StatusCode = 403;
                Response.End();
            }
        }
    }

    /// <summary>Lists the farm's web applications; raises ContextChange when one is chosen or another is.</summary>
    public class WebApplicationSelector : WebControl, IPostBackDataHandler
    {
        public event EventHandler ContextChange;

        private string Selected
        {
            get { return (string)ViewState["Selected"] ?? string.Empty; }
            set { ViewState["Selected"] = value; }
        }

        public SPWebApplication CurrentItem
        {
            get { return Selected.Length == 0 ? null : SPFarm.Local.GetWebApplication(new Guid(Selected)); }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey] ?? string.Empty;
            if (posted == Selected)
            {
                return false;
            }
            Selected = posted;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (ContextChange != null)
            {
                ContextChange(this, EventArgs.Empty);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute("onchange", Page.ClientScript.GetPostBackEventReference(this, string.Empty));
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            Option(writer, string.Empty, "(choose a web application)");
            foreach (SPWebApplication app in SPFarm.Local.WebApplications)
            {
                Option(writer, app.Id.ToString(), app.Name + " - " + app.Url);
            }
            writer.RenderEndTag();
        }

        private void Option(HtmlTextWriter writer, string value, string text)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Value, value);
            if (value == Selected)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Option);
            writer.WriteEncodedText(text);
            writer.RenderEndTag();
        }
    }

    /// <summary>A titled group of form fields.</summary>
    public class InputFormSection : Panel
    {
        public string Title
        {
            get { return GroupingText; }
            set { GroupingText = value; }
        }
    }

    public class InputFormTextBox : TextBox
    {
    }

    /// <summary>A check box that also raises EnabledChanged when Enabled changes.</summary>
    public class InputFormCheckBox : CheckBox
    {
        public event EventHandler EnabledChanged;

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                bool changed = base.Enabled != value;
                base.Enabled = value;
                if (changed && EnabledChanged != null)
                {
                    EnabledChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
