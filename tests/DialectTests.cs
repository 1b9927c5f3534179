using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// The plug-in's SQL runs on the company database in both dialects it sends: SQL Server text
    /// (rewritten by the stand-in) and HANA text (after the plug-in's CaseSensitive).
    /// </summary>
    public class DialectTests
    {
        // Invoice 1 matches every filter; 2 fails the UDF1 filter; 3 is due outside the search
        // period; draft 6 matches and keeps its "-Draft" suffix.
        private const string Invoices =
            "INSERT INTO OINV (DocEntry, DocNum, DocDate, DocDueDate, CardCode, DocTotal, U_TRC_UDF1) VALUES " +
            "(1, 1001, '2024-06-10', date('now'), 'C1', 125.5, 'EDI1'), " +
            "(2, 1002, '2024-06-11', date('now'), 'C1', 10, 'NO'), " +
            "(3, 1003, '2024-06-12', date('now', '-30 days'), 'C1', 10, 'EDI3');" +
            "INSERT INTO ODRF (DocEntry, DocNum, ObjType, DocDate, DocDueDate, CardCode, DocTotal, U_TRC_UDF1) VALUES " +
            "(6, 6, 13, '2024-06-05', date('now', '+1 days'), 'C1', 12, 'EDI6');";

        [Theory]
        [InlineData("MSSQL2016")]
        [InlineData("MSSQL2008")]
        [InlineData("HANADB")]
        public void TransactionListFiltersAndFormatsInBothDialects(string sqlType)
        {
            using var company = new TestCompany(Invoices, sqlType);

            var response = company.Connect().GetTransactionList(TestCompany.Request(
                "<Request ProcessingMode=\"Production\"><Parameters>" +
                "<Parameter Type=\"Filter\" Name=\"Document Type\">Invoice</Parameter>" +
                "<Parameter Type=\"Filter\" Name=\"UDF1.Criteria\">STARTSWITH</Parameter>" +
                "<Parameter Type=\"Filter\" Name=\"UDF1.Value\">EDI</Parameter>" +
                "<Parameter Type=\"Filter\" Name=\"SOFilterRange.TxnSearchPeriodNumber\">3</Parameter>" +
                "<Parameter Type=\"Filter\" Name=\"SOFilterRange.TxnSearchPeriodInterval\">DAY(S)</Parameter>" +
                "</Parameters></Request>"));

            var rows = XElement.Parse(response.OuterXml).Descendants("Transactions").Where(t => t.Element("TransactionKey") != null)
                .Select(t => (string)t.Element("TransactionKey") + " " + (string)t.Element("TransactionDate")).OrderBy(r => r);
            Assert.Equal(new[] { "1-INV 2024-06-10T00:00:00", "6-Draft-INV 2024-06-05T00:00:00" }, rows);
        }

        [Fact]
        public void InventoryReportPagesAndKeepsItemsChangedWithinTheInterval()
        {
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

            Assert.Equal(new[] { "NEW" }, XElement.Parse(response.OuterXml).Descendants("ItemCode").Select(e => e.Value));
        }

        [Fact]
        public void ASqlErrorThrowsWithTheDatabaseMessage()
        {
            using var company = new TestCompany("DROP TABLE OITB;");
            var plugin = company.Connect();

            var error = Assert.ThrowsAny<System.Exception>(() => plugin.GetItemList(TestCompany.Request("<Request/>")));

            Assert.Contains("no such table: OITB", error.Message);
        }
    }
}
