/*
 * Writes a stored procedure as an element named by Name, appends its Body as text under TextKind,
 * and gives StoredProcedureKind as its type name.
 */
using System.Xml;

namespace ProcedureModel;

public partial class StoredProcedureInfo
   {
   public override string GetTypeName ()
      {
      return StoredProcedureKind;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      AppendText(document,node,TextKind,Body);
      return node;
      }
   }
