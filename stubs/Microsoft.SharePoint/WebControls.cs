// Stand-in for SharePoint's administration page controls (Microsoft.SharePoint.WebControls).
using System;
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
            if (RequireSiteAdministrator && !Request.IsLocal)
            {
                Response.StatusCode = 403;
                Response.End();
            }
        }
    }

    /// <summary>Lists the farm's web applications; raises ContextChange when one is chosen or another is.</summary>
    public class WebApplicationSelector : CompositeControl
    {
        private DropDownList list;

        public event EventHandler ContextChange;

        public SPWebApplication CurrentItem
        {
            get
            {
                EnsureChildControls();
                return string.IsNullOrEmpty(list.SelectedValue) ? null : SPFarm.Local.GetWebApplication(new Guid(list.SelectedValue));
            }
        }

        protected override void CreateChildControls()
        {
            list = new DropDownList();
            list.ID = "WebApplications";
            list.AutoPostBack = true;
            list.SelectedIndexChanged += delegate(object sender, EventArgs e)
            {
                if (ContextChange != null)
                {
                    ContextChange(this, e);
                }
            };
            if (Page == null || !Page.IsPostBack)
            {
                list.Items.Add(new ListItem("(choose a web application)", string.Empty));
                foreach (SPWebApplication app in SPFarm.Local.WebApplications)
                {
                    list.Items.Add(new ListItem(app.Name + " - " + app.Url, app.Id.ToString()));
                }
            }
            Controls.Add(list);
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
