/*
 * Sends inbound Purchase Order, Purchase Order Acknowledgement and Purchase Order Change requests
 * through ExportTransactions and checks the rows they leave in the company's tables. Each test
 * builds a new TestCompany from the Company seed, sometimes with extra SQL appended. It then
 * either connects with defaults through company.Connect() or passes settings to
 * company.Plugin.Connect(company.ConnectRequest(...)), always before exporting. PurchaseOrder and
 * OrderChange build the request XML. Query results read as '|'-joined columns and ';'-joined rows,
 * as the expected strings show.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// Purchase Order, Purchase Order Acknowledgement and Purchase Order Change into
    /// SAP, run through ExportTransactions and checked in the company's tables.
    /// </summary>
    public class OrderTests
    {
        // Customer C1 (price list 1, ship-to "Store 1"), vendor V1, items A1 (bar code 0001) and A2 (C1's
        // catalog number C1-A2) bought from V1, sales
        // kit K1 (2 x A1), order series 100 and 900, quotations 700; purchase order 500 (A1 x 5); sales
        // order 99 for PO-1 / store 0042 (A1 x 3, A2 x 1).
        private const string Company = @"
INSERT INTO OCRD (CardCode, CardName, CardType, ListNum, ShipToDef) VALUES ('C1', 'Cust One', 'C', 1, 'Store 1'), ('V1', 'Vendor One', 'S', NULL, NULL);
INSERT INTO CRD1 (CardCode, Address, AdresType, Street, City) VALUES ('C1', 'Store 1', 'S', 'Main St', 'Springfield');
INSERT INTO OITM (ItemCode, ItemName, CardCode, CodeBars) VALUES ('A1', 'Widget', 'V1', '0001'), ('A2', 'Gadget', 'V1', NULL), ('K1', 'Kit', NULL, NULL);
INSERT INTO OSCN (ItemCode, CardCode, Substitute) VALUES ('A2', 'C1', 'C1-A2');
INSERT INTO OITT (Code, TreeType, Qauntity) VALUES ('K1', 'S', 1);
INSERT INTO ITT1 (Father, ChildNum, Code, Quantity, Warehouse) VALUES ('K1', 0, 'A1', 2, '01');
INSERT INTO OWHS (WhsCode, WhsName) VALUES ('01', 'Main');
INSERT INTO OPLN (ListNum, ListName, BASE_NUM) VALUES (1, 'Base', 1);
INSERT INTO ITM1 (ItemCode, PriceList, Price) VALUES ('A1', 1, 10), ('A2', 1, 20), ('K1', 1, 30);
INSERT INTO NNM1 (Series, SeriesName, ObjectCode, NextNumber) VALUES (1, 'Primary', 17, 100), (2, 'EDI', 17, 900), (3, 'Primary', 22, 501), (4, 'Primary', 23, 700);
INSERT INTO ONNM (ObjectCode, DfltSeries) VALUES (17, 1), (22, 3), (23, 4);
INSERT INTO OPOR (DocEntry, DocNum, CardCode, CardName) VALUES (1, 500, 'V1', 'Vendor One');
INSERT INTO POR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, Price, PriceBefDi) VALUES (1, 0, 0, 'A1', 5, 5, 4, 4);
INSERT INTO ORDR (DocEntry, DocNum, CardCode, CardName, U_TRC_PONm, U_TRC_ConsSt) VALUES (1, 99, 'C1', 'Cust One', 'PO-1', '0042');
INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, Price, PriceBefDi, U_TRC_LNum) VALUES
    (1, 0, 0, 'A1', 3, 3, 10, 10, '1'), (1, 1, 1, 'A2', 1, 1, 20, 20, '2');
";

        /// <summary>
        /// Builds three lines: an item line (A1 × 4 at 9.5 unless itemCode is given), a text line
        /// and kit K1 × 2 at 30. poNumber fills both NumAtCard and U_TRC_PONm. Store 0042 is the
        /// seeded order's store, so passing "PO-1" repeats order 99. header is spliced into Header
        /// and more after Lines.
        /// </summary>
        private static string PurchaseOrder(string poNumber = "PO-7", string itemCode = "A1", string header = "", string more = "") =>
            "<Request><Transaction TransactionType=\"Purchase Order\"><Header><CardCode>C1</CardCode><U_TRC_ASNT>STANDARD</U_TRC_ASNT>"
            + $"<NumAtCard>{poNumber}</NumAtCard><U_TRC_PONm>{poNumber}</U_TRC_PONm><U_TRC_ConsSt>0042</U_TRC_ConsSt><DocDueDate>2026-12-20</DocDueDate>{header}</Header><Lines>"
            + $"<Line><ItemCode>{itemCode}</ItemCode><Quantity>4</Quantity><UnitPrice>9.5</UnitPrice><WarehouseCode>01</WarehouseCode><U_TRC_LNum>1</U_TRC_LNum></Line>"
            + "<Line><LineType>T</LineType><LineText>Gift wrap</LineText></Line>"
            + "<Line><ItemCode>K1</ItemCode><Quantity>2</Quantity><UnitPrice>30</UnitPrice><WarehouseCode>01</WarehouseCode><U_TRC_LNum>2</U_TRC_LNum></Line>"
            + $"</Lines>{more}</Transaction></Request>";

        /// <summary>
        /// Aims at seeded order 99 through its PO-1 and store 0042; the caller's lines replace the
        /// whole Lines content.
        /// </summary>
        private static string OrderChange(string lines, string header = "") =>
            "<Request><Transaction TransactionType=\"Purchase Order Change\"><Header><CardCode>C1</CardCode><U_TRC_PONm>PO-1</U_TRC_PONm>"
            + $"<U_TRC_ConsSt>0042</U_TRC_ConsSt>{header}</Header><Lines>{lines}</Lines></Transaction></Request>";

        [Fact]
        public void PurchaseOrderAddsASalesOrderWithItsLinesKitAndTextLine()
        {
            using var company = new TestCompany(Company);
            company.Connect().ExportTransactions(TestCompany.Request(PurchaseOrder()));

            // The new order is DocEntry 2, after seeded entry 1, with DocNum 100, the NextNumber
            // of series 1, which ONNM makes the default for object 17. CardName and the Store 1 /
            // Springfield ship-to come from the partner. DocTotal 98 = 4 × 9.5 + 2 × 30. The
            // length check requires a 36-character U_TRC_DocLookupID.
            Assert.Equal("2|100|1|C1|Cust One|PO-7|SOIP|2026-12-20|Store 1|Springfield|98",
                company.Query("SELECT o.DocEntry, DocNum, Series, CardCode, CardName, NumAtCard, U_TRC_ASNT, DocDueDate, ShipToCode, CityS, DocTotal "
                    + "FROM ORDR o JOIN RDR12 a ON a.DocEntry = o.DocEntry AND a.ObjectType = 17 WHERE U_TRC_PONm = 'PO-7' AND length(U_TRC_DocLookupID) = 36"));
            Assert.Equal("0|A1|4|9.5|N|1;1|K1|2|30|S|2;2|A1|4|0|I|", company.Query("SELECT LineNum, ItemCode, Quantity, Price, TreeType, U_TRC_LNum FROM RDR1 WHERE DocEntry = 2 ORDER BY VisOrder"));
            // The text line is stored in RDR10, not RDR1, and AftLineNum 0 places it after the
            // first item line.
            Assert.Equal("0|T|Gift wrap", company.Query("SELECT AftLineNum, LineType, LineText FROM RDR10 WHERE DocEntry = 2"));
        }

        [Fact]
        public void PurchaseOrderAcknowledgementUpdatesThePurchaseOrder()
        {
            using var company = new TestCompany(Company);
            company.Connect().ExportTransactions(TestCompany.Request(
                "<Request><Transaction TransactionType=\"Purchase Order Acknowledgement\"><Header><DocNum>500</DocNum><CardCode>V1</CardCode>"
                + "<Comments>Ack 500</Comments></Header><Lines><Line><LineNum>0</LineNum><ItemCode>A1</ItemCode><Quantity>8</Quantity></Line>"
                + "<Line><LineNum>1</LineNum><ItemCode>A2</ItemCode><Quantity>2</Quantity><UnitPrice>7</UnitPrice></Line></Lines></Transaction></Request>"));

            Assert.Equal("500|Ack 500|46", company.Query("SELECT DocNum, Comments, DocTotal FROM OPOR"));
            // OpenQty follows the new Quantity on both lines.
            Assert.Equal("0|A1|8|8|4;1|A2|2|2|7", company.Query("SELECT LineNum, ItemCode, Quantity, OpenQty, Price FROM POR1 ORDER BY VisOrder"));
        }

        // A new line sent with an empty LineNum is added after the purchase order's lines.
        [Fact]
        public void AcknowledgementAddsANewLineThatHasNoLineNumber()
        {
            using var company = new TestCompany(Company);
            company.Connect().ExportTransactions(TestCompany.Request(
                "<Request><Transaction TransactionType=\"Purchase Order Acknowledgement\"><Header><DocNum>500</DocNum><CardCode>V1</CardCode></Header>"
                + "<Lines><Line><LineNum>0</LineNum><ItemCode>A1</ItemCode><Quantity>5</Quantity></Line>"
                + "<Line><LineNum></LineNum><ItemCode>A2</ItemCode><Quantity>2</Quantity><UnitPrice>7</UnitPrice></Line></Lines></Transaction></Request>"));

            Assert.Equal("0|A1|5|4;1|A2|2|7", company.Query("SELECT LineNum, ItemCode, Quantity, Price FROM POR1 ORDER BY VisOrder"));
        }

        [Fact]
        public void AcknowledgementOfAnUnknownPurchaseOrderGivesItsError()
        {
            using var company = new TestCompany(Company);
            var response = company.Connect().ExportTransactions(TestCompany.Request(
                "<Request><Transaction TransactionType=\"Purchase Order Acknowledgement\"><Header><DocNum>999</DocNum><CardCode>V1</CardCode></Header>"
                + "<Lines><Line><LineNum>0</LineNum><ItemCode>A1</ItemCode><Quantity>8</Quantity></Line></Lines></Transaction></Request>"));

            // Statuses here joins each status's severity and message with '|'.
            Assert.Equal("Error|Cannot find Purchase Order number 999.", TestCompany.Statuses(response, "StatusSeverity", "StatusMessage"));
        }

        [Fact]
        public void PurchaseOrderChangeUpdatesTheSalesOrderLines()
        {
            using var company = new TestCompany(Company);
            // Neither line carries U_TRC_LNum.
            company.Connect().ExportTransactions(TestCompany.Request(OrderChange(
                "<Line><ItemCode>A1</ItemCode><Quantity>6</Quantity><UnitPrice>10</UnitPrice></Line>"
                + "<Line><ItemCode>K1</ItemCode><Quantity>1</Quantity><UnitPrice>30</UnitPrice></Line>")));

            Assert.Equal("0|A1|6|O;1|A2|1|O;2|K1|1|O;3|A1|2|O", company.Query("SELECT LineNum, ItemCode, Quantity, LineStatus FROM RDR1 WHERE DocEntry = 1 ORDER BY VisOrder"));
        }

        // Remove Line Item replaces the order's lines by the message's; Close Line Item closes the
        // lines the message leaves out; CancelOrder cancels the order.
        [Theory]
        [InlineData("Remove Line Item", "", "A1|6|O|N")]
        [InlineData("Close Line Item", "", "A1|6|O|N;A2|1|C|N")]
        [InlineData("", "<CancelOrder>TRUE</CancelOrder>", "A1|3|C|Y;A2|1|C|Y")]
        public void PurchaseOrderChangeRemovesClosesOrCancels(string cancelItem, string header, string expected)
        {
            using var company = new TestCompany(Company);
            // The cancel case passes an empty CancelItem, so only the CancelOrder header decides
            // its outcome.
            company.Plugin.Connect(company.ConnectRequest(("CancelItem", cancelItem)));
            company.Plugin.ExportTransactions(TestCompany.Request(OrderChange("<Line><ItemCode>A1</ItemCode><Quantity>6</Quantity><UnitPrice>10</UnitPrice><U_TRC_LNum>1</U_TRC_LNum></Line>", header)));

            // The ORDR join puts the order's CANCELED on each line. On cancel, A1 keeps its old
            // quantity of 3, so the message's lines are not applied.
            Assert.Equal(expected, company.Query("SELECT ItemCode, Quantity, LineStatus, CANCELED FROM RDR1 JOIN ORDR USING (DocEntry) ORDER BY VisOrder"));
        }

        // CreatePOas, at partner level, makes a draft (ODRF with ObjType 17) or a quotation; with
        // approval procedures on the order becomes a draft too.
        [Theory]
        [InlineData("Draft Sales Order", "", "SELECT ObjType, CardCode FROM ODRF", "17|C1")]
        [InlineData("Quotation", "", "SELECT DocNum, CardCode FROM OQUT", "700|C1")]
        [InlineData("Sales Order", "UPDATE OADM SET EnbApprDI = 'Y';", "SELECT ObjType, CardCode FROM ODRF", "17|C1")]
        public void PurchaseOrderBecomesTheConfiguredSalesDocument(string createAs, string sql, string query, string expected)
        {
            using var company = new TestCompany(Company + sql);
            // Keyed by card code and transaction type. It is filled before Connect in both tests
            // that use it.
            company.Plugin.TransactionConfigurations["C1|Purchase Order"] = $"<Parameters><Parameter Type=\"Configuration\" Name=\"CreatePOas\">{createAs}</Parameter></Parameters>";
            company.Plugin.Connect(company.ConnectRequest(("UsePartnerLevelSettings", "Y")));
            company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder()));

            // Each query has no WHERE of its own, so the PO filter can be appended.
            Assert.Equal(expected, company.Query(query + " WHERE U_TRC_PONm = 'PO-7'"));
            // Only seeded order 99 remains in ORDR, so no sales order was added in any case.
            Assert.Equal("1", company.Query("SELECT count(*) FROM ORDR"));
        }

        // Draft numbers count on from the partner's NextDraftDocNo.NextDocumentNumber, as the platform holds it.
        [Fact]
        public void DraftPurchaseOrdersTakeTheNumbersAfterThePartnersCounter()
        {
            // A draft with DocNum 1 already exists, so the new drafts cannot simply continue from
            // it.
            using var company = new TestCompany(Company + "INSERT INTO ODRF (DocEntry, DocNum, ObjType, CardCode) VALUES (1, 1, 17, 'C1');");
            company.Plugin.TransactionConfigurations["C1|Purchase Order"] = "<Parameters><Parameter Type=\"Configuration\" Name=\"CreatePOas\">Draft Sales Order</Parameter>"
                + "<Parameter Type=\"Configuration\" Name=\"UseNextDraftDocumentNumber\">Y</Parameter><Parameter Type=\"Configuration\" Name=\"NextDraftDocNo.NextDocumentNumber\">9500</Parameter></Parameters>";
            company.Plugin.Connect(company.ConnectRequest(("UsePartnerLevelSettings", "Y")));
            company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder()));
            // A second, distinct PO number, so the two requests make two drafts.
            company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder("PO-8")));

            // The seeded draft keeps 1, and the new drafts count on from 9500 to 9501 and 9502 in
            // DocEntry order.
            Assert.Equal("1;9501;9502", company.Query("SELECT DocNum FROM ODRF ORDER BY DocEntry"));
        }

        // A bad request leaves its error and no sales order.
        [Theory]
        [InlineData("PO-7", "X9", "DuplicatePO", "N", "Purchase Order Item Line 1: X9 does not exist in SAP.")]
        [InlineData("PO-7", "A1", "SOSeries", "NOPE", "Series: NOPE does not exist in Sales Document: SALESORDER.")]
        [InlineData("PO-1", "A1", "DuplicatePO", "Y", "Error: Duplicate PO #: PO-1 and Store #: 0042")]
        [InlineData("PO-7", "A1", "PRICEVERIFICATION", "Validate EDI/SAP Price (Error if Different)", "Price Difference for Item: A1 EDI price: 9.5 SAP price: 10.")]
        public void BadPurchaseOrderLeavesItsErrorAndNoDocument(string poNumber, string itemCode, string setting, string value, string error)
        {
            using var company = new TestCompany(Company);
            // DuplicatePOCheck is given in every case. Worked cases: X9 is not in OITM, and NOPE
            // is not a series. PO-1 with store 0042 is already order 99. A1's EDI price of 9.5
            // differs from its price of 10 in C1's price list 1.
            company.Plugin.Connect(company.ConnectRequest((setting, value), ("DuplicatePOCheck", "Purchase Order Number and Store Number")));
            var response = company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder(poNumber, itemCode)));

            Assert.StartsWith("Error|", TestCompany.Statuses(response));
            Assert.Contains(error, TestCompany.Statuses(response));
            // Still one order, and series 1's NextNumber is still 100, so a refused request does
            // not use up an order number.
            Assert.Equal("1|100", company.Query("SELECT count(*), (SELECT NextNumber FROM NNM1 WHERE Series = 1) FROM ORDR"));
        }

        // Lines that name their item by bar code or by the customer's catalog number get its item
        // code, and so does the text line after them.
        [Fact]
        public void PurchaseOrderFindsItemsByBarCodeAndCatalogNumber()
        {
            using var company = new TestCompany(Company);
            // Bar code 0001 is A1's CodeBars, and C1-A2 is C1's OSCN substitute for A2. Replacing
            // K1 removes the kit, so no component line follows.
            company.Connect().ExportTransactions(TestCompany.Request(PurchaseOrder().Replace("<ItemCode>A1</ItemCode>", "<BarCode>0001</BarCode>")
                .Replace("<ItemCode>K1</ItemCode>", "<SubCatNum>C1-A2</SubCatNum>")));

            Assert.Equal("A1;A2", company.Query("SELECT ItemCode FROM RDR1 WHERE DocEntry = 2 ORDER BY VisOrder"));
            Assert.Equal("0|Gift wrap", company.Query("SELECT AftLineNum, LineText FROM RDR10 WHERE DocEntry = 2"));
        }

        [Fact]
        public void PurchaseOrderCreatesTheCustomerItNames()
        {
            using var company = new TestCompany(Company);
            company.Plugin.Connect(company.ConnectRequest(("ENABLECUSTOMERCREATIONONEXPORT", "Y"), ("CUSTOMERVERIFICATIONONEXPORT", "Customer Name")));
            // WEB is not a partner in the seed; the Customer block is placed after Lines through
            // more.
            company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder(more:
                "<Customer><CardName>New Shop</CardName><Contact><FirstName>Ann</FirstName><LastName>Lee</LastName></Contact>"
                + "<ShipToAddress><AddressName>Shop</AddressName><Street>1 High St</Street><City>Salem</City></ShipToAddress></Customer>")
                .Replace("<CardCode>C1</CardCode>", "<CardCode>WEB</CardCode>")));

            // The new code is the card name in capitals without its space, followed by 00000001.
            // The customer's ship-to address becomes its default.
            Assert.Equal("NEWSHOP00000001|New Shop|Shop|Shop|Salem", company.Query("SELECT CardCode, CardName, ShipToDef, CRD1.Address, CRD1.City FROM OCRD JOIN CRD1 USING (CardCode) WHERE CardName = 'New Shop'"));
            // Contacts in CntctCode order: Ann Lee, whose Name is "New Shop", then one with empty
            // first and last names named "Blank".
            Assert.Equal("Ann|Lee|New Shop;||Blank", company.Query("SELECT FirstName, LastName, Name FROM OCPR WHERE CardCode = 'NEWSHOP00000001' ORDER BY CntctCode"));
            // The order is written under the new code, not under WEB.
            Assert.Equal("NEWSHOP00000001", company.Query("SELECT CardCode FROM ORDR WHERE U_TRC_PONm = 'PO-7'"));
        }

        // An existing customer sent with a new ship-to address keeps its addresses and gets the new one.
        [Fact]
        public void PurchaseOrderAddsANewShipToAddressToAnExistingCustomer()
        {
            using var company = new TestCompany(Company);
            company.Plugin.Connect(company.ConnectRequest(("ENABLECUSTOMERCREATIONONEXPORT", "Y"), ("CUSTOMERVERIFICATIONONEXPORT", "Customer Name")));
            company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder(more:
                "<Customer><CardName>Cust One</CardName><Contact><FirstName>Ann</FirstName><LastName>Lee</LastName></Contact>"
                + "<ShipToAddress><AddressName>Store 2</AddressName><Street>2 Oak St</Street><City>Salem</City></ShipToAddress></Customer>")));

            // Store 1 is unchanged, and Store 2 is added as a ship-to (S) row.
            Assert.Equal("Store 1|S|Main St|Springfield;Store 2|S|2 Oak St|Salem", company.Query("SELECT Address, AdresType, Street, City FROM CRD1 WHERE CardCode = 'C1' ORDER BY Address"));
            // The name Cust One resolves to C1, so no new customer is added.
            Assert.Equal("C1", company.Query("SELECT CardCode FROM ORDR WHERE U_TRC_PONm = 'PO-7'"));
        }

        // A line named by its bar code does not stop an order under a blanket agreement; the
        // agreement's item lines are referenced.
        [Fact]
        public void PurchaseOrderUnderAnAgreementTakesLinesNamedByBarCode()
        {
            using var company = new TestCompany(Company + "INSERT INTO OOAT (AbsID, BpCode, U_TRC_AgreementNo) VALUES (1, 'C1', 'BA-1');"
                + "INSERT INTO OAT1 (AgrNo, AgrLineNum, ItemCode, PlanQty, UnitPrice) VALUES (1, 0, 'K1', 10, 30);");
            var response = company.Connect().ExportTransactions(TestCompany.Request(PurchaseOrder(header: "<TRC_AgreementNo>BA-1</TRC_AgreementNo>")
                .Replace("<ItemCode>A1</ItemCode>", "<BarCode>0001</BarCode>")));

            // The first status is Info, not Error.
            Assert.StartsWith("Info|", TestCompany.Statuses(response));
            Assert.Equal("A1||;K1|1|0", company.Query("SELECT ItemCode, AgrNo, AgrLnNum FROM RDR1 WHERE DocEntry = 2 AND TreeType <> 'I' ORDER BY VisOrder"));
        }

        [Fact]
        public void DropShipOrderGetsAPurchaseOrderFromTheItemsVendor()
        {
            using var company = new TestCompany(Company);
            company.Plugin.Connect(company.ConnectRequest(("CreateDropShipPO", "Y")));
            // Removing the K1 line leaves A1 as the only item line to buy.
            company.Plugin.ExportTransactions(TestCompany.Request(PurchaseOrder(header:
                "<DropShipCode>EDIDROP</DropShipCode><ShipToAddress><Street>9 Elm St</Street><City>Dover</City></ShipToAddress>").Replace(
                "<Line><ItemCode>K1</ItemCode><Quantity>2</Quantity><UnitPrice>30</UnitPrice><WarehouseCode>01</WarehouseCode><U_TRC_LNum>2</U_TRC_LNum></Line>", "")));

            Assert.Equal("V1|Based On Sales Orders 100.|Dover|A1|4|2|17|0", company.Query(
                "SELECT CardCode, Comments, CityS, ItemCode, Quantity, BaseEntry, BaseType, BaseLine FROM OPOR JOIN POR1 USING (DocEntry) JOIN POR12 USING (DocEntry) WHERE DocNum = 501"));
            // The sales order gets the drop-ship city, and its line points back to purchase order
            // 501 with document type 22.
            Assert.Equal("Dover|501|22", company.Query("SELECT CityS, PoTrgNum, PcDocType FROM RDR1 JOIN RDR12 USING (DocEntry) WHERE DocEntry = 2"));
        }
    }
}
