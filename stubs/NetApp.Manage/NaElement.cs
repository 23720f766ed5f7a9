// Replacement of the NetApp Manageability SDK (not served by any registry), written from its
// callers in NetAppOntapAPI: one ONTAPI element, a name with either text content or child elements.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NetApp.Manage
{
    public class NaElement
    {
        public string Name { get; }
        public string Content { get; set; }
        private readonly List<NaElement> children = new List<NaElement>();

        public NaElement(string name, string content = null)
        {
            Name = name;
            Content = content;
        }

        public void AddChildElement(NaElement child) => children.Add(child);

        public void AddNewChild(string name, string content) => children.Add(new NaElement(name, content));

        public List<NaElement> GetChildren() => children;

        public NaElement GetChildByName(string name) => children.FirstOrDefault(c => c.Name == name);

        public string GetChildContent(string name) => GetChildByName(name)?.Content;

        /// <summary>Element names are taken without their namespace, as ONTAPI replies carry one.</summary>
        public static NaElement FromXml(XElement xml)
        {
            NaElement element = new NaElement(xml.Name.LocalName, xml.HasElements ? null : xml.Value);
            foreach (XElement child in xml.Elements())
            {
                element.AddChildElement(FromXml(child));
            }
            return element;
        }

        public XElement ToXml(XNamespace ns)
        {
            return new XElement(ns + Name, Content, children.Select(c => c.ToXml(ns)));
        }
    }
}
