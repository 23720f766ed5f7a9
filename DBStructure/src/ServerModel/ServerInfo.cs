/*
 * Keeps a list of databases; it does not derive from ModelObject.
 */
using System.Collections;

namespace ServerModel;

public class ServerInfo
   {
   public ArrayList DatabaseList;
   public const string DatabasesKey = "Databases";
   }
