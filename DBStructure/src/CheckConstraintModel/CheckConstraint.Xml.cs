/*
 * Serializes a check constraint as an element named by ConstraintName, passes Expression to
 * SetOptional under ValueKey, and reports CheckConstraintKey as its type name.
 */
using System.Xml;

namespace CheckConstraintModel;

public partial class CheckConstraint
   {
   public override string GetTypeName ()
      {
      return CheckConstraintKey;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,ConstraintName);
      SetOptional(node,ValueKey,Expression);
      return node;
      }
   }
