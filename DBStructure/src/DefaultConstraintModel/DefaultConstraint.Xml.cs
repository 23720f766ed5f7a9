/*
 * Serializes a default constraint as an element named by Name, passes DefaultExpression to
 * SetOptional under ValueKey, and gives DefaultConstraintKey as its type name.
 */
using System.Xml;

namespace DefaultConstraintModel;

public partial class DefaultConstraint
   {
   public override string GetTypeName ()
      {
      return DefaultConstraintKey;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      SetOptional(node,ValueKey,DefaultExpression);
      return node;
      }
   }
