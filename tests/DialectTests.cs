/*
 * Checks, on a TestCompany built from seed SQL and an SQL type, that the inventory report's
 * Interval filter keeps only recently changed items, and that a database error reaches the caller.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// The inventory report's interval filter (SQL Server's DATEDIFF), and a SQL error reaching the caller.
    /// </summary>
    public class DialectTests
    {
        [Fact]
        public void InventoryReportPagesAndKeepsItemsChangedWithinTheInterval()
        {
            // date('now', '-1 days') keeps NEW's UpdateDate one day old whenever the test runs,
            // while OLD's stays years in the past.
            using var company = new TestCompany(
                "INSERT INTO OWHS (WhsCode, WhsName, DropShip, Inactive) VALUES ('01', 'Main', 'N', 'N');" +
                "INSERT INTO OITM (ItemCode, ItemName, InvntItem, frozenFor, CreateDate, UpdateDate) VALUES " +
                "('NEW', 'Changed yesterday', 'Y', 'N', '2020-01-01', date('now', '-1 days')), " +
                "('OLD', 'Unchanged', 'Y', 'N', '2020-01-01', '2020-01-02');" +
                "INSERT INTO OITW (ItemCode, WhsCode, OnHand, IsCommited, OnOrder) VALUES ('NEW', '01', 5, 0, 0), ('OLD', '01', 7, 0, 0);",
                "MSSQL2008");

            var response = company.Connect().ImportTransactions(TestCompany.Request(
                "<Request ProcessingMode=\"ImportBatchByDate\"><Parameters>" +
                "<Parameter Type=\"Filter\" Name=\"InventoryType\">Inventory Report</Parameter>" +
                "<Parameter Type=\"Filter\" Name=\"PriceSource\">Last Purchase Price</Parameter>" +
                "<Parameter Type=\"Filter\" Name=\"Interval\">5</Parameter>" +
                "</Parameters></Request>"));

            // With Interval 5, NEW (changed 1 day ago) passes and OLD (updated 2020-01-02) drops
            // out.
            Assert.Equal(new[] { "NEW" }, XElement.Parse(response.OuterXml).Descendants("ItemCode").Select(e => e.Value));
        }

        [Fact]
        public void ASqlErrorThrowsWithTheDatabaseMessage()
        {
            // Dropping the item-group table makes GetItemList's query fail inside the database.
            using var company = new TestCompany("DROP TABLE OITB;");
            var plugin = company.Connect();

            var error = Assert.ThrowsAny<System.Exception>(() => plugin.GetItemList(TestCompany.Request("<Request/>")));

            // The SQLite error text must appear inside the thrown message.
            Assert.Contains("no such table: OITB", error.Message);
        }
    }
}
