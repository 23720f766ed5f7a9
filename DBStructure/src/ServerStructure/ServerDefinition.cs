/*
 * Holds one server's schema snapshot: server and database names, lists of databases, views,
 * functions, stored procedures and tables, a name-keyed table map, a character set, and key and
 * version strings.
 */
using System.Collections;
using System.Collections.Generic;
using VCLib.Expressions.Enums;
using ModelBase;
using TableModel;

namespace ServerStructure;

public partial class ServerDefinition : ModelObject
   {
   public string ServerName;
   public ArrayList DatabaseList;
   public string DatabaseName;
   public ArrayList ViewList;
   /// <summary>
   /// Kept sorted by string key; adding a key that is already present through Add throws.
   /// </summary>
   public SortedDictionary<string, TableDefinition> TableMap;
   public const string ServerKey = "Server";
   public const string DatabaseKey = "Database";
   public const string FunctionsKey = "Functions";
   public const string StoredProceduresKey = "StoredProcedures";
   public const string TablesKey = "Tables";
   public const string TypesKey = "Types";
   public const string ViewsKey = "Views";
   public const string Mssql2000Version = "MSSQL2000";
   public const string OracleVersion = "ORACLE";
   public const string CharacterSetKey = "CharacterSet";
   public ArrayList FunctionList;
   public ArrayList StoredProcedureList;
   public ArrayList TableList;
   public CharacterSet CharacterSetValue;
   }
