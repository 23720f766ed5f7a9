/*
 * Builds a small in-memory model of one database server and prints it as XML on standard output.
 * BuildServer nests the objects: an outer server definition holds one database definition, which
 * holds the Orders table, a view, a function and a procedure. Main asks only the top object for
 * its node. Each object's ToXmlNode builds its own element and calls ToXmlNode on the objects in
 * its lists, so that one call produces the whole tree.
 */
using System;
using System.Collections;
using System.Xml;
using VCLib.Expressions.Enums;
using CheckConstraintModel;
using ColumnDefinitions;
using DefaultConstraintModel;
using ForeignKeyModel;
using FunctionModel;
using IndexModel;
using ObjectModel;
using PrimaryKeyModel;
using ProcedureModel;
using ServerStructure;
using SortingModel;
using TableModel;
using UniqueConstraintModel;
using ViewModel;

namespace DBStructure.Example;

/// <summary>
/// Builds a server definition with one database and writes it to stdout as XML.
/// </summary>
internal static class Program
   {
   private static void Main ()
      {
      XmlDocument document = new XmlDocument();
      // The server node becomes the document's single root element.
      document.AppendChild(BuildServer().ToXmlNode(document));
      document.Save(Console.Out);
      // Ends the output with a line break after the XML.
      Console.WriteLine();
      }

   private static ServerDefinition BuildServer ()
      {
      // A null character set writes no CharacterSet attribute: Id gives Length="4" only, while
      // OrderNumber gives Length="20" and CharacterSet="Unicode".
      ColumnDefinition id = Column("Id",4,null);
      ColumnDefinition number = Column("OrderNumber",20,CharacterSet.Unicode);
      ColumnDefinition status = Column("Status",1,CharacterSet.Ansi);
      TableDefinition orders = new TableDefinition { Name="Orders" };
      orders.ColumnList = new ArrayList { id, Column("CustomerId",4,null), Column("OrderDate",8,null), number, status };
      orders.PrimaryKey = new PrimaryKeyInfo { Name="PK_Orders", KeyColumns=new ArrayList { new ColumnHolder { Definition=id } } };
      // Indexed columns are written directly inside the index: OrderDate with Order="DESC", and Id
      // with Order="ASC" because Descending defaults to false. Status is written inside an
      // IncludingColumn group.
      orders.IndexList = new ArrayList { new IndexDefinition { Name="IX_Orders_Date", Table=orders,
         IndexedColumns=new ArrayList { new SortingInfo { SortColumnName="OrderDate", Descending=true }, new SortingInfo { SortColumnName="Id" } },
         IncludedColumns=new ArrayList { new SortingInfo { SortColumnName="Status" } } } };
      orders.ForeignKeyList = new ArrayList { new ForeignKeyInfo { ForeignKeyName="FK_Orders_Customers", ColumnName="CustomerId", TableName="Customers", ReferencedColumn="Id" } };
      orders.CheckConstraintList = new ArrayList { new CheckConstraint { ConstraintName="CK_Orders_Status", Expression="Status IN ('N','P','S')" } };
      orders.DefaultConstraintList = new ArrayList { new DefaultConstraint { Name="DF_Orders_Status", DefaultExpression="'N'" } };
      orders.UniqueConstraintList = new ArrayList { new UniqueConstraint { ConstraintName="UQ_Orders_Number", ColumnList=new ArrayList { new ColumnHolder { Definition=number } } } };

      ServerDefinition shop = new ServerDefinition { ServerName="SQL01", DatabaseName="Shop", CharacterSetValue=CharacterSet.Unicode };
      shop.TableList = new ArrayList { orders };
      shop.ViewList = new ArrayList { new ViewDefinition { Name="OpenOrders", ViewBody="SELECT Id, OrderNumber FROM Orders WHERE Status = 'N'" } };
      shop.FunctionList = new ArrayList { new FunctionDefinition { Name="OrderCount", Body="CREATE FUNCTION OrderCount() RETURNS int AS BEGIN RETURN (SELECT COUNT(*) FROM Orders) END" } };
      shop.StoredProcedureList = new ArrayList { new StoredProcedureInfo { Name="CloseOrder", Body="CREATE PROCEDURE CloseOrder @Id int AS UPDATE Orders SET Status = 'S' WHERE Id = @Id" } };
      // With no DatabaseName, this outer definition is written as a Server element named SQL01.
      // shop, which names a database, is written inside it as a Database element named Shop.
      return new ServerDefinition { ServerName="SQL01", DatabaseList=new ArrayList { shop } };
      }

   private static ColumnDefinition Column (string name, int maxSize, CharacterSet? characterSet)
      {
      return new ColumnDefinition { Name=name, MaxSize=maxSize, CharacterSet=characterSet };
      }
   }
