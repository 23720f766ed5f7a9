/*
 * Checks the XML that model objects write through ToXmlNode. One test runs DBStructure.Example.exe
 * and queries its output with XPath, one element kind at a time. The others build objects directly
 * through Write and compare the exact OuterXml. Together they show which attributes are always
 * written, which are left out when unset, and how nested lists keep their owner.
 */
using System.Collections;
using System.Xml;
using ColumnDefinitions;
using DefaultConstraintModel;
using IndexModel;
using ServerStructure;
using SortingModel;
using TableModel;
using Tests.Common;
using VCLib.Expressions.Enums;
using ViewModel;
using Xunit;

namespace DbModel.Tests
{
    public class ModelXmlTests
    {
        /// <summary>
        /// ToXmlNode is given the document so that its nodes belong to it; appending the node as
        /// the root lets OuterXml and XPath start at the object itself.
        /// </summary>
        private static XmlElement Write(ModelBase.ModelObject item)
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(item.ToXmlNode(document));
            return document.DocumentElement;
        }

        [Fact]
        public void J24_ExampleWritesServerModelAsXml()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Run.Mono("DBStructure.Example.exe", ""));
            // One path pins the server, the database with its character set, and the table; if any
            // step is missing, the result is null.
            XmlNode table = document.SelectSingleNode("/Server[@Name='SQL01']/Database[@Name='Shop'][@CharacterSet='Unicode']/Tables/Table[@Name='Orders']");
            Assert.NotNull(table);
            Assert.Equal(5, table.SelectNodes("Columns/Column").Count);
            // The Status column carries its own "Ansi" even though its database is marked Unicode.
            Assert.Equal("Ansi", table.SelectSingleNode("Columns/Column[@Name='Status']/@CharacterSet").Value);
            Assert.NotNull(table.SelectSingleNode("PrimaryKey[@Name='PK_Orders']/Column[@Name='Id']"));
            XmlNodeList sorted = table.SelectNodes("Indexes/Index[@Name='IX_Orders_Date']/Sorting");
            // Both the order of the Sorting elements and each element's direction count, so a
            // reversed or unsorted index fails the joined comparison.
            Assert.Equal("OrderDate DESC,Id ASC", sorted[0].Attributes["Column"].Value + " " + sorted[0].Attributes["Order"].Value + "," + sorted[1].Attributes["Column"].Value + " " + sorted[1].Attributes["Order"].Value);
            // An included column is written as a Sorting element inside IncludingColumn.
            Assert.NotNull(table.SelectSingleNode("Indexes/Index/IncludingColumn/Sorting[@Column='Status']"));
            Assert.NotNull(table.SelectSingleNode("ForeignKeys/ForeignKey[@Name='FK_Orders_Customers'][@Column='CustomerId'][@Table='Customers'][@TableColumn='Id']"));
            Assert.Equal("Status IN ('N','P','S')", table.SelectSingleNode("CheckConstraints/CheckConstraint[@Name='CK_Orders_Status']/@Value").Value);
            Assert.Equal("'N'", table.SelectSingleNode("DefaultConstraints/DefaultConstraint[@Name='DF_Orders_Status']/@Value").Value);
            Assert.NotNull(table.SelectSingleNode("UniqueConstraints/UniqueConstraint[@Name='UQ_Orders_Number']/Column[@Name='OrderNumber']"));
            // The parent is Tables and its parent the Database, which holds views, functions and
            // procedures beside its tables.
            XmlNode database = table.ParentNode.ParentNode;
            Assert.StartsWith("SELECT", database.SelectSingleNode("Views/View[@Name='OpenOrders']/Text").InnerText);
            Assert.StartsWith("CREATE FUNCTION", database.SelectSingleNode("Functions/Function[@Name='OrderCount']/Text").InnerText);
            Assert.StartsWith("CREATE PROCEDURE", database.SelectSingleNode("StoredProcedures/StoredProcedure[@Name='CloseOrder']/Text").InnerText);
        }

        [Fact]
        public void OptionalPartsAbsentWriteNothing()
        {
            // With only a name set, Table and View write just Name, Server always adds
            // CharacterSet="Default", and Column always writes Length, as 0 when MaxSize is unset.
            Assert.Equal("<Table Name=\"T\" />", Write(new TableDefinition { Name = "T" }).OuterXml);
            Assert.Equal("<Server Name=\"S\" CharacterSet=\"Default\" />", Write(new ServerDefinition { ServerName = "S" }).OuterXml);
            Assert.Equal("<View Name=\"V\" />", Write(new ViewDefinition { Name = "V" }).OuterXml);
            Assert.Equal("<Column Name=\"C\" Length=\"0\" />", Write(new ColumnDefinition { Name = "C" }).OuterXml);
            // MaxSize becomes Length, and the default constraint is nested as a child element
            // whose Value is the DefaultExpression.
            XmlElement column = Write(new ColumnDefinition { Name = "C", MaxSize = 10, CharacterSet = CharacterSet.Utf8, DefaultValue = new DefaultConstraint { Name = "DF", DefaultExpression = "0" } });
            Assert.Equal("<Column Name=\"C\" Length=\"10\" CharacterSet=\"Utf8\"><DefaultConstraint Name=\"DF\" Value=\"0\" /></Column>", column.OuterXml);
        }

        [Fact]
        public void NestedListsStayWithTheirOwner()
        {
            // An index with a descending column, inside a table that will sit inside the first
            // database.
            TableDefinition first = new TableDefinition { Name = "A", IndexList = new ArrayList { new IndexDefinition { Name = "IX", IndexedColumns = new ArrayList { new SortingInfo { SortColumnName = "X", Descending = true } } } } };
            ServerDefinition server = new ServerDefinition
            {
                ServerName = "S",
                DatabaseList = new ArrayList
                {
                    new ServerDefinition { DatabaseName = "D1", TableList = new ArrayList { first } },
                    new ServerDefinition { DatabaseName = "D2", TableList = new ArrayList() }
                }
            };
            XmlElement root = Write(server);
            Assert.Equal("DESC", root.SelectSingleNode("Database[@Name='D1']/Tables/Table[@Name='A']/Indexes/Index[@Name='IX']/Sorting[@Column='X']/@Order").Value);
            // An empty but present TableList still writes an empty Tables element, unlike the
            // unset lists above, which write nothing.
            Assert.Equal("<Database Name=\"D2\" CharacterSet=\"Default\"><Tables /></Database>", root.SelectSingleNode("Database[@Name='D2']").OuterXml);
        }
    }
}
