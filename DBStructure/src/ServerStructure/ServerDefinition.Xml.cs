using System.Xml;

namespace ServerStructure;

public partial class ServerDefinition
   {
   /// <summary>
   /// One class stands for a server and for each database on it: a definition that names a
   /// database is written as a Database, otherwise as a Server.
   /// </summary>
   public override string GetTypeName ()
      {
      return DatabaseName==null ? ServerKey : DatabaseKey;
      }

   /// <summary>
   /// The server's databases are written straight inside it, the other lists in their groups.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,DatabaseName ?? ServerName);
      node.SetAttribute(CharacterSetKey,CharacterSetValue.ToString());
      AppendList(document,node,null,DatabaseList);
      AppendList(document,node,TablesKey,TableList);
      AppendList(document,node,ViewsKey,ViewList);
      AppendList(document,node,FunctionsKey,FunctionList);
      AppendList(document,node,StoredProceduresKey,StoredProcedureList);
      return node;
      }
   }
