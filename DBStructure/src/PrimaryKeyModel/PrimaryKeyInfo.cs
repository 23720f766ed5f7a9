/*
 * Holds a primary key's ordinal and its list of key columns, with kind strings.
 */
using System.Collections;
using ModelBase;

namespace PrimaryKeyModel;

public partial class PrimaryKeyInfo : ModelObject
   {
   public int KeyOrdinal;
   public ArrayList KeyColumns;
   public const string ClusteredKind = "Clustered";
   public const string PrimaryKeyKind = "PrimaryKey";
   }
