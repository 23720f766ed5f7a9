using System.Collections;
using System.Xml;

namespace ModelBase;

public abstract partial class ModelObject 
   {
   public string Name
      {
      get { return name; }
      set { name = value; }
      }

   /// <summary>
   /// Element named by GetTypeName, with the given name as its Name attribute when there is one.
   /// </summary>
   protected XmlElement NewNode (XmlDocument document, string nodeName)
      {
      XmlElement node = document.CreateElement(GetTypeName());
      SetOptional(node,NameKey,nodeName);
      return node;
      }

   /// <summary>
   /// Sets the attribute only when there is a value.
   /// </summary>
   protected static void SetOptional (XmlElement node, string key, string value)
      {
      if (value!=null)
         node.SetAttribute(key,value);
      }

   /// <summary>
   /// Writes each item through its own ToXmlNode, inside a group element named key,
   /// or straight into parent when key is null. A null list writes nothing.
   /// </summary>
   protected static void AppendList (XmlDocument document, XmlNode parent, string key, IEnumerable items)
      {
      if (items==null)
         return;
      XmlNode group = key==null ? parent : parent.AppendChild(document.CreateElement(key));
      foreach (ModelObject item in items)
         group.AppendChild(item.ToXmlNode(document));
      }

   /// <summary>
   /// Body text (view, function, procedure) as a child element named key; null writes nothing.
   /// </summary>
   protected static void AppendText (XmlDocument document, XmlNode parent, string key, string text)
      {
      if (text!=null)
         parent.AppendChild(document.CreateElement(key)).InnerText = text;
      }
   }
