/*
 * Writes a function as an element named by Name, appends its Body as text under TextKey, and gives
 * FunctionKey as its type name.
 */
using System.Xml;

namespace FunctionModel;

public partial class FunctionDefinition
   {
   public override string GetTypeName ()
      {
      return FunctionKey;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      AppendText(document,node,TextKey,Body);
      return node;
      }
   }
