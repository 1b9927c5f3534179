using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// The inventory report (its two writers, chosen by SQLTYPE, and the InventoryReport
    /// handshake of GetTransactionList) and the item catalog, through ImportTransactions in
    /// ImportBatchByDate mode.
    /// </summary>
    public class InventoryTests
    {
        // Items A1 (last purchase 2.5, list "Base" 9.99) in 01 (10 in stock, 4 committed, 3 ordered, location Main)
        // and 02 (5, North), A2 (last purchase 4, no price in "Base") in 01; C1 buys from "Base" with a 10 %
        // special discount on A1; receipts of A1 at 2 and then 3.
        private const string Company = @"
INSERT INTO OITB (ItmsGrpCod, ItmsGrpNam) VALUES (100, 'Items');
INSERT INTO OWGT (UnitCode, UnitDisply) VALUES (2, 'kg');
INSERT INTO OITM (ItemCode, ItemName, ItmsGrpCod, LastPurPrc, LstEvlPric, BWght1Unit, InvntryUom) VALUES
    ('A1', 'Widget', 100, 2.5, 2.4, 2, 'EA'), ('A2', 'Gadget', 100, 4, 4.1, 2, 'EA');
INSERT INTO OLCT (Code, Location) VALUES (1, 'Main'), (2, 'North');
INSERT INTO OWHS (WhsCode, WhsName, Location) VALUES ('01', 'One', 1), ('02', 'Two', 2);
INSERT INTO OITW (ItemCode, WhsCode, OnHand, IsCommited, OnOrder) VALUES ('A1', '01', 10, 4, 3), ('A1', '02', 5, 0, 0), ('A2', '01', 2, 0, 1);
INSERT INTO OPLN (ListNum, ListName) VALUES (1, 'Base');
INSERT INTO ITM1 (ItemCode, PriceList, Price, Currency) VALUES ('A1', 1, 9.99, 'USD');
INSERT INTO OCRD (CardCode, CardName, CardType, ListNum) VALUES ('C1', 'Cust One', 'C', 1);
INSERT INTO OSPP (ItemCode, CardCode, ListNum, Currency, Discount) VALUES ('A1', 'C1', 1, 'USD', 10);
INSERT INTO OBCD (BcdEntry, ItemCode, BcdCode, BcdName) VALUES (1, 'A1', '0001', 'Each');
INSERT INTO OINM (TransNum, ItemCode, DocDate, OpenQty, OpenValue) VALUES (1, 'A1', '2026-01-05', 10, 20), (2, 'A1', '2026-02-05', 10, 30);
";

        // Runs ImportTransactions (or GetTransactionList in the handshake) on a fresh company; parameters are
        // "Name=Value" separated by '|', and OPTIMIZEXML, a setting, is sent as the first, Configuration, one.
        private static XElement Run(string sqlType, string parameters, bool optimizeXml = false, string mode = "ImportBatchByDate")
        {
            using var company = new TestCompany(Company, sqlType);
            var request = TestCompany.FilterRequest(mode, parameters, optimizeXml ? "<Parameter Type=\"Configuration\" Name=\"OPTIMIZEXML\">true</Parameter>" : "");
            var plugin = company.Connect();
            return XElement.Parse((mode == "InventoryReport" ? plugin.GetTransactionList(request) : plugin.ImportTransactions(request)).OuterXml);
        }

        // The items as "field|field..." joined by ';', each Warehouse child of an item in brackets.
        private static string Items(XElement response, params string[] fields) =>
            string.Join(";", response.Descendants("Item").Select(item => string.Join("|", fields.Select(f => item.Element(f)?.Value))
                + string.Concat(item.Elements("Warehouse").Select(w => "[" + string.Join("|",
                    new[] { "WhsCode", "Location", "InStock", "Committed", "Ordered", "Available" }.Select(f => w.Element(f).Value)) + "]"))));

        [Theory]
        [InlineData("MSSQL2008")]
        [InlineData("MSSQL2016")]
        [InlineData("HANADB")]
        public void InventoryReportListsEachItemPerWarehouseWithStockAndPrice(string sqlType)
        {
            var response = Run(sqlType, "InventoryType=Inventory Report|PriceSource=Base|AdditionalItemAndPricingData=true|PriceLists=Base");

            Assert.Equal("A1|01|Main|Items|kg|10|4|3|9|9.99|99.90|0001Each;A1|02|North|Items|kg|5|0|0|5|9.99|49.95|0001Each;A2|01|Main|Items|kg|2|0|1|3|0.00|0.00|",
                Items(response, "ItemCode", "WhsCode", "Location", "ItemGroup", "WeightUom", "InStock", "Committed", "Ordered", "Available", "ItemPrice", "Total", "BarCodes"));
            Assert.Equal("1|Base|9.99", string.Join("|", response.Descendants("PriceList").First().Elements().Select(e => e.Value)));
            Assert.Equal("Inventory Report", response.Element("ResponseStatus").Element("Status").Attribute("TransactionType").Value);
        }

        [Theory]
        [InlineData("MSSQL2016")]
        [InlineData("HANADB")]
        public void CatalogListsEachItemWithItsWarehousesBarcodesAndPartnerPrices(string sqlType)
        {
            var response = Run(sqlType, "InventoryType=Catalog|PriceSource=Last Purchase Price|IncludeSpecialPricing=true|SpecialPricingBP=C1");

            // A1's receipts give its last purchase (first receipt) and last evaluated (last receipt) prices; A2 has none.
            Assert.Equal("A1|2|3|2.00|15|0001Each[01||10|4|3|9][02||5|0|0|5];A2|4|4.1|4.00|2|[01||2|0|1|3]",
                Items(response, "ItemCode", "LastPurchasePrice", "LastEvaluatedPrice", "ItemPrice", "InStock", "BarCodes"));
            Assert.Equal("C1|9.99|USD|10|8.99;C1|0||0|0.00", string.Join(";", response.Descendants("SpecialPrice").Select(p => string.Join("|", p.Elements().Select(e => e.Value)))));
            Assert.Equal("Catalog", response.Element("ResponseStatus").Element("Status").Attribute("TransactionType").Value);
        }

        // An unknown price source falls back to the last purchase price in both writers and the catalog.
        [Theory]
        [InlineData("MSSQL2008", "Inventory Report", "A1|2.50;A1|2.50;A2|4.00")]
        [InlineData("MSSQL2016", "Inventory Report", "A1|2.50;A1|2.50;A2|4.00")]
        [InlineData("MSSQL2016", "Catalog", "A1|2.00[01||10|4|3|9][02||5|0|0|5];A2|4.00[01||2|0|1|3]")]
        public void UnknownPriceSourceFallsBackToLastPurchasePrice(string sqlType, string inventoryType, string expected)
        {
            Assert.Equal(expected, Items(Run(sqlType, $"InventoryType={inventoryType}|PriceSource=Price 99"), "ItemCode", "ItemPrice"));
        }

        // SUMQTY merges an item's warehouses into one row; OPTIMIZEXML gives each item its warehouses as Warehouse
        // children, one per warehouse or, with SUMQTY, one for all.
        [Theory]
        [InlineData("MSSQL2008", false, "A1|01,02|Main,North|15|4|3|14|37.50;A2|01|Main|2|0|1|3|8.00")]
        [InlineData("MSSQL2016", false, "A1|01,02|Main,North|15|4|3|14|37.50;A2|01|Main|2|0|1|3|8.00")]
        [InlineData("MSSQL2008", true, "A1|||15|4|3|14|37.50[01, 02|Main, North|15|4|3|14];A2|||2|0|1|3|8.00[01|Main|2|0|1|3]")]
        [InlineData("MSSQL2016", true, "A1|||15|4|3|14|37.50[01,02|Main,North|15|4|3|14];A2|||2|0|1|3|8.00[01|Main|2|0|1|3]")]
        public void SumQtyMergesAnItemsWarehouses(string sqlType, bool optimizeXml, string expected)
        {
            Assert.Equal(expected, Items(Run(sqlType, "InventoryType=Inventory Report|SumQty=true", optimizeXml),
                "ItemCode", "WhsCode", "Location", "InStock", "Committed", "Ordered", "Available", "Total"));
        }

        [Theory]
        [InlineData("MSSQL2008")]
        [InlineData("MSSQL2016")]
        public void OptimizeXmlGivesEachItemItsWarehouses(string sqlType)
        {
            Assert.Equal("A1|15|14[01|Main|10|4|3|9][02|North|5|0|0|5];A2|2|3[01|Main|2|0|1|3]",
                Items(Run(sqlType, "InventoryType=Inventory Report", true), "ItemCode", "InStock", "Available"));
        }

        // The handshake checks the filters against the company: a known set gives the one Inventory Report
        // transaction, an unknown group, location, warehouse or price source stops it.
        [Theory]
        [InlineData("ItemGroups=Items|WarehousesOrLocations=01;02|PriceSource=Base", null)]
        [InlineData("ItemGroups=Tools", "Cannot find item group name 'Tools' in SAP")]
        [InlineData("SearchMethod=By Location|WarehousesOrLocations=Main;South", "Cannot find location 'South' in SAP")]
        [InlineData("WarehousesOrLocations=01;09", "Cannot find warehouse '09' in SAP")]
        [InlineData("PriceSource=Price 99", "Cannot find Price source name 'Price 99' in SAP")]
        public void HandshakeChecksTheFilters(string filters, string error)
        {
            if (error != null)
            {
                Assert.Equal(error, Assert.ThrowsAny<Exception>(() => Run("MSSQL2016", "InventoryType=Inventory Report|" + filters, mode: "InventoryReport")).Message);
                return;
            }
            var transaction = Run("MSSQL2016", "InventoryType=Inventory Report|" + filters, mode: "InventoryReport").Descendants("Transactions").Last();
            Assert.Equal("Inventory Report|0|ALL", string.Join("|", new[] { "TransactionType", "TransactionKey", "CustomerName" }.Select(e => transaction.Element(e).Value)));
        }

        // Without the handshake, an unknown warehouse selects no stock in the high-performance writer and the catalog.
        [Theory]
        [InlineData("Inventory Report", "")]
        [InlineData("Catalog", "A1|0;A2|0")]
        public void UnknownWarehouseSelectsNoStock(string inventoryType, string expected)
        {
            Assert.Equal(expected, Items(Run("MSSQL2016", $"InventoryType={inventoryType}|WarehousesOrLocations=09"), "ItemCode", "InStock"));
        }
    }
}
