using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace SELSARIA.Server
{
    public partial class Configuration
    {
        private static readonly FieldInfo[] Fields = typeof(Configuration).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(int) || f.FieldType == typeof(bool)).ToArray();

        /// <summary>
        /// Each setting and flag is read from the section's attribute or child element of the
        /// same name; one that is absent keeps its value.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            foreach (FieldInfo field in Fields)
            {
                string text = section.Attributes?[field.Name]?.Value ?? section[field.Name]?.InnerText;
                if (text != null)
                {
                    field.SetValue(null, field.FieldType == typeof(int) ? (object)int.Parse(text) : bool.Parse(text));
                }
            }
            return this;
        }

        public override string ToString()
        {
            return string.Join(" ", Fields.Select(f => f.Name + "=" + f.GetValue(null)));
        }
    }
}
