// Stand-in for SharePoint's farm administration object model (Microsoft.SharePoint.Administration).
// The farm's state lives in one XML file named by the SPFARM environment variable; every process
// (admin command, web hosts, tests) that names the same file sees the same farm.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private static readonly object Sync = new object();
        private static SPFarm local;
        private readonly Dictionary<Guid, SPWebApplication> webApplications = new Dictionary<Guid, SPWebApplication>();
        private DateTime stamp;
        private long length;

        public string FilePath { get; private set; }
        public XDocument Document { get; private set; }
        public int Version { get; private set; }
        public SPServiceCollection Services { get; private set; }

        private SPFarm(string path)
        {
            FilePath = Path.GetFullPath(path);
            Services = new SPServiceCollection(this);
        }

        /// <summary>The farm of the file named by SPFARM, read again whenever another process changed it.</summary>
        public static SPFarm Local
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SPFARM");
                // An unset SPFARM throws in this stub, whereas SharePoint's SPFarm.Local returns
                // null on a machine that is not joined to a farm.
                if (string.IsNullOrEmpty(path))
                {
                    throw new InvalidOperationException("SPFARM does not name a farm file.");
                }
                lock (Sync)
                {
                    if (local == null || local.FilePath != Path.GetFullPath(path))
                    {
                        local = new SPFarm(path);
                    }
                    local.Refresh();
                    return local;
                }
            }
        }

        public XElement Root
        {
            get
            {
                lock (Sync)
                {
                    Refresh();
                    return Document.Root;
                }
            }
        }

        private void Refresh()
        {
            FileInfo file = new FileInfo(FilePath);
            if (Document == null || file.LastWriteTimeUtc != stamp || file.Length != length)
            {
                Document = XDocument.Load(FilePath);
                Remember(file);
                Version++;
            }
        }

        public IEnumerable<SPWebApplication> WebApplications
        {
            get
            {
                return Root.Elements("WebApplication").Select(e => GetWebApplication((Guid)e.Attribute("Id"))).ToList();
            }
        }

        public SPWebApplication GetWebApplication(Guid id)
        {
            lock (webApplications)
            {
                SPWebApplication app;
                if (!webApplications.TryGetValue(id, out app))
                {
                    app = new SPWebApplication(this, id);
                    webApplications.Add(id, app);
                }
                return app;
            }
        }

        /// <summary>The web application whose URL starts the given URL.</summary>
        public SPWebApplication GetWebApplication(Uri url)
        {
            return WebApplications.FirstOrDefault(a => UrlStarts(url.ToString(), a.Url));
        }

        public string MapPath(string relative)
        {
            return Path.Combine(Path.GetDirectoryName(FilePath), relative);
        }

        public void Save()
        {
            lock (Sync)
            {
                Document.Save(FilePath);
                Remember(new FileInfo(FilePath));
            }
        }

        private void Remember(FileInfo file)
        {
            stamp = file.LastWriteTimeUtc;
            length = file.Length;
        }

        internal static bool UrlStarts(string url, string prefix)
        {
            string p = prefix.TrimEnd('/');
            return url.StartsWith(p, StringComparison.OrdinalIgnoreCase)
                && (url.Length == p.Length || "/?#".IndexOf(url[p.Length]) >= 0);
        }
    }

    public class SPServiceCollection
    {
        private readonly SPWebService webService;

        internal SPServiceCollection(SPFarm farm)
        {
            webService = new SPWebService(farm);
        }

        public T GetValue<T>() where T : class
        {
            // This stub holds only the one SPWebService, so any other T gives null; SharePoint
            // instead looks up a registered service of type T.
            return webService as T;
        }
    }

    public class SPWebService
    {
        private readonly SPFarm farm;

        internal SPWebService(SPFarm farm)
        {
            this.farm = farm;
        }

        /// <summary>Writes each web application's web.config: its base file plus its modifications in Sequence order.</summary>
        public void ApplyWebConfigModifications()
        {
            // This stub writes each web.config at once, rebuilt from web.base.config. SharePoint
            // instead hands the change to a timer job that applies it on the farm's servers.
            foreach (SPWebApplication app in farm.WebApplications)
            {
                XmlDocument config = new XmlDocument();
                config.Load(Path.Combine(app.PhysicalPath, "web.base.config"));
                foreach (SPWebConfigModification mod in app.WebConfigModifications.OrderBy(m => m.Sequence))
                {
                    XmlElement parent = config.SelectSingleNode(mod.Path) as XmlElement;
                    if (parent == null)
                    {
                        continue;
                    }
                    if (mod.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute)
                    {
                        parent.SetAttribute(mod.Name, mod.Value);
                    }
                    else if (parent.SelectSingleNode(mod.Name) == null)
                    {
                        XmlDocumentFragment node = config.CreateDocumentFragment();
                        node.InnerXml = mod.Value;
                        parent.AppendChild(node);
                    }
                }
                config.Save(Path.Combine(app.PhysicalPath, "web.config"));
            }
        }
    }

    public class SPWebApplication
    {
        private readonly SPFarm farm;
        private Collection<SPWebConfigModification> modifications;
        private int modificationsVersion;

        internal SPWebApplication(SPFarm farm, Guid id)
        {
            this.farm = farm;
            Id = id;
        }

        public Guid Id { get; private set; }
        public SPFarm Farm { get { return farm; } }
        public string Name { get { return (string)Element.Attribute("Name"); } }
        public string Url { get { return (string)Element.Attribute("Url"); } }
        public string PhysicalPath { get { return farm.MapPath((string)Element.Attribute("Path")); } }

        public XElement Element
        {
            get { return farm.Root.Elements("WebApplication").First(e => (Guid)e.Attribute("Id") == Id); }
        }

        public IEnumerable<SPSite> Sites
        {
            get { return Element.Elements("Site").Select(e => new SPSite(this, e)).ToList(); }
        }

        /// <summary>The saved modifications, with the changes made since the last Update.</summary>
        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get
            {
                XElement element = Element;
                if (modifications == null || modificationsVersion != farm.Version)
                {
                    modifications = new Collection<SPWebConfigModification>(element.Elements("WebConfigModification").Select(e => new SPWebConfigModification
                    {
                        Path = (string)e.Attribute("Path"),
                        Name = (string)e.Attribute("Name"),
                        Sequence = (uint)e.Attribute("Sequence"),
                        Owner = (string)e.Attribute("Owner"),
                        Type = (SPWebConfigModification.SPWebConfigModificationType)Enum.Parse(typeof(SPWebConfigModification.SPWebConfigModificationType), (string)e.Attribute("Type")),
                        Value = (string)e.Attribute("Value"),
                    }).ToList());
                    modificationsVersion = farm.Version;
                }
                return modifications;
            }
        }

        public void Update()
        {
            List<XElement> mods = WebConfigModifications.Select(m => new XElement("WebConfigModification",
                new XAttribute("Path", m.Path), new XAttribute("Name", m.Name), new XAttribute("Sequence", m.Sequence),
                new XAttribute("Owner", m.Owner), new XAttribute("Type", m.Type), m.Value == null ? null : new XAttribute("Value", m.Value))).ToList();
            XElement element = Element;
            element.Elements("WebConfigModification").Remove();
            element.AddFirst(mods);
            farm.Save();
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode,
            EnsureAttribute,
            EnsureSection,
        }

        public string Path { get; set; }
        public string Name { get; set; }
        public uint Sequence { get; set; }
        public string Owner { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }
    }
}
