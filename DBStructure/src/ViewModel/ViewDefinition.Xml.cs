/*
 * Writes a view as an element named by Name, appends its ViewBody as text under TextKey, and gives
 * ViewKey as its type name.
 */
using System.Xml;

namespace ViewModel;

public partial class ViewDefinition
   {
   public override string GetTypeName ()
      {
      return ViewKey;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      AppendText(document,node,TextKey,ViewBody);
      return node;
      }
   }
