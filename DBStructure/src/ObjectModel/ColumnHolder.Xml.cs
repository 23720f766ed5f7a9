using System.Xml;

namespace ObjectModel;

public partial class ColumnHolder
   {
   public override string GetTypeName ()
      {
      return ColumnKey;
      }

   /// <summary>
   /// Written as a reference to the held column, by its name only.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      return NewNode(document,Definition.Name);
      }
   }
