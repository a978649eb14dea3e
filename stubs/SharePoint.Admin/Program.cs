// Stand-in for SharePoint's administration command and its item event dispatch, on the farm named
// by SPFARM. It does SharePoint's part only: it records which features are installed and where
// they are active, creates a feature's receiver from its Feature.xml and calls it, and fires an
// item event at the receivers registered on a web.
//
//   spadmin install|uninstall <Feature.xml>
//   spadmin activate|deactivate <Feature.xml> <web application URL>
//   spadmin fire <web URL> <list title> <event type> [<item name> [<user>]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePoint.Admin
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "install":
                        Features.Install(args[1]);
                        break;
                    case "uninstall":
                        Features.Uninstall(args[1]);
                        break;
                    case "activate":
                        Features.Activate(args[1], args[2]);
                        break;
                    case "deactivate":
                        Features.Deactivate(args[1], args[2]);
                        break;
                    case "fire":
                        foreach (string line in ItemEvents.Fire(args[1], args[2], args[3], args.Length > 4 ? args[4] : null, args.Length > 5 ? args[5] : Environment.UserName))
                        {
                            Console.WriteLine(line);
                        }
                        return 0;
                    default:
                        Console.Error.WriteLine("usage: spadmin install|uninstall <Feature.xml> | activate|deactivate <Feature.xml> <web application URL>"
                            + " | fire <web URL> <list title> <event type> [<item name> [<user>]]");
                        return 2;
                }
                Console.WriteLine("Operation completed successfully.");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }

    public static class Features
    {
        static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/";

        public static void Install(string featureXml)
        {
            XElement feature = Load(featureXml);
            SPFarm farm = SPFarm.Local;
            if (Definition(farm, feature) != null)
            {
                throw new InvalidOperationException("The feature " + Title(feature) + " is already installed.");
            }
            Receiver(feature).FeatureInstalled(new SPFeatureReceiverProperties());
            farm.Root.Add(new XElement("FeatureDefinition", new XAttribute("Id", Id(feature)), new XAttribute("Title", Title(feature))));
            farm.Save();
        }

        public static void Uninstall(string featureXml)
        {
            XElement feature = Load(featureXml);
            SPFarm farm = SPFarm.Local;
            XElement definition = Installed(farm, feature);
            if (farm.WebApplications.Any(a => Activation(a, feature) != null))
            {
                throw new InvalidOperationException("The feature " + Title(feature) + " is still active; deactivate it first.");
            }
            Receiver(feature).FeatureUninstalling(new SPFeatureReceiverProperties());
            definition.Remove();
            farm.Save();
        }

        public static void Activate(string featureXml, string url)
        {
            XElement feature = Load(featureXml);
            SPWebApplication app = WebApplication(feature, url);
            if (Activation(app, feature) != null)
            {
                throw new InvalidOperationException("The feature " + Title(feature) + " is already active on " + app.Url + ".");
            }
            Receiver(feature).FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature(app) });
            app.Element.Add(new XElement("Feature", new XAttribute("Id", Id(feature))));
            app.Farm.Save();
        }

        public static void Deactivate(string featureXml, string url)
        {
            XElement feature = Load(featureXml);
            SPWebApplication app = WebApplication(feature, url);
            if (Activation(app, feature) == null)
            {
                throw new InvalidOperationException("The feature " + Title(feature) + " is not active on " + app.Url + ".");
            }
            Receiver(feature).FeatureDeactivating(new SPFeatureReceiverProperties { Feature = new SPFeature(app) });
            Activation(app, feature).Remove();
            app.Farm.Save();
        }

        static XElement Load(string featureXml)
        {
            XElement feature = XDocument.Load(featureXml).Root;
            // Only features whose Scope is WebApplication are accepted here; SharePoint itself
            // also installs and activates features scoped to Farm, Site and Web.
            if (feature.Name != Ns + "Feature" || (string)feature.Attribute("Scope") != "WebApplication")
            {
                throw new InvalidOperationException(featureXml + " is not a feature scoped to a web application.");
            }
            return feature;
        }

        static Guid Id(XElement feature)
        {
            return (Guid)feature.Attribute("Id");
        }

        static string Title(XElement feature)
        {
            return "'" + (string)feature.Attribute("Title") + "' (" + Id(feature) + ")";
        }

        static XElement Definition(SPFarm farm, XElement feature)
        {
            return farm.Root.Elements("FeatureDefinition").FirstOrDefault(d => (Guid)d.Attribute("Id") == Id(feature));
        }

        static XElement Installed(SPFarm farm, XElement feature)
        {
            XElement definition = Definition(farm, feature);
            if (definition == null)
            {
                throw new InvalidOperationException("The feature " + Title(feature) + " is not installed.");
            }
            return definition;
        }

        static XElement Activation(SPWebApplication app, XElement feature)
        {
            return app.Element.Elements("Feature").FirstOrDefault(d => (Guid)d.Attribute("Id") == Id(feature));
        }

        static SPWebApplication WebApplication(XElement feature, string url)
        {
            SPFarm farm = SPFarm.Local;
            Installed(farm, feature);
            SPWebApplication app = farm.GetWebApplication(new Uri(url));
            if (app == null)
            {
                throw new InvalidOperationException("No web application is at " + url + ".");
            }
            return app;
        }

        /// <summary>The receiver named by ReceiverAssembly and ReceiverClass.</summary>
        static SPFeatureReceiver Receiver(XElement feature)
        {
            // With throwOnError set, a Feature.xml that names no receiver makes install,
            // uninstall, activate and deactivate all throw here, whereas SharePoint lets a feature
            // have no receiver and simply calls none.
            Type type = Type.GetType((string)feature.Attribute("ReceiverClass") + ", " + (string)feature.Attribute("ReceiverAssembly"), true);
            return (SPFeatureReceiver)Activator.CreateInstance(type);
        }
    }
}

namespace SharePoint.Admin
{
    public static class ItemEvents
    {
        /// <summary>
        /// Calls each receiver registered on the web for the event type, each in an application
        /// domain whose configuration file is the web application's web.config, as SharePoint's
        /// worker process has it; gives one line a receiver with its Status, Cancel and ErrorMessage.
        /// </summary>
        public static List<string> Fire(string webUrl, string listTitle, string eventType, string itemName, string user)
        {
            SPSite site = new SPSite(webUrl);
            SPWeb web = site.OpenWeb(webUrl);
            SPEventReceiverType type = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), eventType);
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = Path.Combine(site.WebApplication.PhysicalPath, "web.config");
            List<string> lines = new List<string>();
            foreach (SPEventReceiverDefinition definition in web.EventReceivers.Where(d => d.Type == type))
            {
                AppDomain domain = AppDomain.CreateDomain("receiver", null, setup);
                try
                {
                    Dispatcher dispatcher = (Dispatcher)domain.CreateInstanceAndUnwrap(typeof(Dispatcher).Assembly.FullName, typeof(Dispatcher).FullName);
                    lines.Add(dispatcher.Call(definition.Assembly, definition.Class, web.Url, listTitle, itemName, type, user));
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
            if (lines.Count == 0)
            {
                lines.Add("No receiver is registered for " + eventType + " on " + web.Url + ".");
            }
            return lines;
        }
    }

    public class Dispatcher : MarshalByRefObject
    {
        public string Call(string assembly, string className, string webUrl, string listTitle, string itemName, SPEventReceiverType type, string user)
        {
            SPWeb web = new SPSite(webUrl).OpenWeb(webUrl);
            SPList list = web.Lists[listTitle];
            SPListItem item = itemName == null ? null : list.Items.First(i => string.Equals(i.Name, itemName, StringComparison.OrdinalIgnoreCase));
            SPItemEventProperties properties = new SPItemEventProperties(web, list, item, type, user);
            SPItemEventReceiver receiver = (SPItemEventReceiver)Activator.CreateInstance(Type.GetType(className + ", " + assembly, true));
            // Every event type, after events included, is called synchronously and its properties
            // read straight away; in SharePoint the after events such as ItemAdded run
            // asynchronously by default.
            typeof(SPItemEventReceiver).GetMethod(type.ToString()).Invoke(receiver, new object[] { properties });
            return className + " " + type + " on " + list.Title + (item == null ? "" : "/" + item.Name) + ": Status=" + properties.Status
                + " Cancel=" + properties.Cancel + " ErrorMessage=" + properties.ErrorMessage;
        }
    }
}
