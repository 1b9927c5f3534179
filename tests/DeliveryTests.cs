/*
 * Runs the plug-in's ExportTransactions end to end against a company seeded by one SQL script,
 * then reads the posted SAP tables back with SQL. Each test builds its own TestCompany from the
 * shared seed, sometimes with rows appended. It connects, either plainly or with option name/value
 * pairs, and sends request XML built by the small string helpers. Assertions compare strings in
 * which, as the expected values show, rows are joined by semicolons and columns by bars. Shipping
 * advice, advance ship notice, A/R and A/P invoices are covered, and so are bad requests that must
 * leave no document behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// Warehouse Shipping Advice, Advance Ship Notice, AR Invoice and A/P Invoice into SAP,
    /// run through ExportTransactions and checked in the company's tables.
    /// </summary>
    public class DeliveryTests
    {
        // Customers C1 and C2, vendor V1; items A1 and A2, batch item B1 (batch BT-1), serial item S1
        // (SN-1/M-1, SN-2/M-2), sales kit K1 (2 x A1); bin 1 of warehouse 01 holds 100 A1, pick list 1
        // picks A1 for order 10. Sales order 10 (C1): A1 x5, B1 x4 (batch BT-1 allocated) with header
        // and line freight; sales order 11 (C2): A1 x3, S1 x2, K1 x1 with its component. Purchase
        // order 20 (V1): A1 x10, B1 x6, received in part by goods receipt 30 (A1 x4).
        private const string Company = @"
INSERT INTO OCRD (CardCode, CardName, CardType) VALUES ('C1', 'Cust One', 'C'), ('C2', 'Cust Two', 'C'), ('V1', 'Vendor One', 'S');
INSERT INTO OITM (ItemCode, ItemName, ManBtchNum, ManSerNum, InvntItem) VALUES ('A1', 'Widget', 'N', 'N', 'Y'), ('A2', 'Gadget', 'N', 'N', 'Y'),
    ('B1', 'Paint', 'Y', 'N', 'Y'), ('S1', 'Scanner', 'N', 'Y', 'Y'), ('K1', 'Kit', 'N', 'N', 'N');
INSERT INTO OITT (Code, TreeType, Qauntity) VALUES ('K1', 'S', 1);
INSERT INTO ITT1 (Father, ChildNum, Code, Quantity) VALUES ('K1', 0, 'A1', 2);
INSERT INTO OWHS (WhsCode, WhsName) VALUES ('01', 'Main');
INSERT INTO OITW (ItemCode, WhsCode, OnHand) VALUES ('A1', '01', 100), ('B1', '01', 10), ('S1', '01', 2);
INSERT INTO OBTN (AbsEntry, ItemCode, SysNumber, DistNumber) VALUES (1, 'B1', 1, 'BT-1');
INSERT INTO OSRN (AbsEntry, ItemCode, SysNumber, DistNumber, MnfSerial) VALUES (1, 'S1', 1, 'SN-1', 'M-1'), (2, 'S1', 2, 'SN-2', 'M-2');
INSERT INTO OSRI (ItemCode, SysSerial, Status) VALUES ('S1', 1, 0), ('S1', 2, 0);
INSERT INTO OBIN (AbsEntry, WhsCode, BinCode) VALUES (1, '01', '01-A');
INSERT INTO OIBQ (AbsEntry, ItemCode, BinAbs, WhsCode, OnHandQty) VALUES (1, 'A1', 1, '01', 100);
INSERT INTO OPKL (AbsEntry) VALUES (1);
INSERT INTO PKL1 (AbsEntry, PickEntry, OrderEntry, OrderLine) VALUES (1, 0, 1, 0);
INSERT INTO PKL2 (AbsEntry, PickEntry, ItemCode, SnBEntry, BinAbs, RelQtty) VALUES (1, 0, 'A1', 0, 1, 5);
INSERT INTO ORDR (DocEntry, DocNum, CardCode) VALUES (1, 10, 'C1'), (2, 11, 'C2');
INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, InvQty, PriceBefDi, Price, WhsCode, TreeType) VALUES
    (1, 0, 0, 'A1', 5, 5, 5, 10, 10, '01', 'N'), (1, 1, 1, 'B1', 4, 4, 4, 20, 20, '01', 'N'), (2, 0, 0, 'A1', 3, 3, 3, 10, 10, '01', 'N'),
    (2, 1, 1, 'S1', 2, 2, 2, 50, 50, '01', 'N'), (2, 2, 2, 'K1', 1, 1, 1, 30, 30, '01', 'S'), (2, 3, 3, 'A1', 2, 2, 2, 0, 0, '01', 'I');
INSERT INTO RDR3 (DocEntry, LineNum, ExpnsCode, Comments, DistrbMthd, LineTotal) VALUES (1, 0, 1, 'Freight', 'Q', 12.5);
INSERT INTO RDR2 (DocEntry, LineNum, GroupNum, ExpnsCode, LineTotal) VALUES (1, 1, 0, 2, 3);
INSERT INTO OITL (LogEntry, ItemCode, DocEntry, DocLine, DocType, ApplyEntry, ApplyLine, ApplyType, StockEff) VALUES (1, 'B1', 1, 1, 17, 1, 1, 17, 2);
INSERT INTO ITL1 (LogEntry, ItemCode, MdAbsEntry, SysNumber, AllocQty) VALUES (1, 'B1', 1, 1, 4);
INSERT INTO OPOR (DocEntry, DocNum, CardCode) VALUES (1, 20, 'V1');
INSERT INTO POR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, PriceBefDi, Price, WhsCode) VALUES
    (1, 0, 0, 'A1', 10, 10, 4, 4, '01'), (1, 1, 1, 'B1', 6, 6, 8, 8, '01');
INSERT INTO OPDN (DocEntry, DocNum, CardCode) VALUES (1, 30, 'V1');
INSERT INTO PDN1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, PriceBefDi, Price, WhsCode, BaseType, BaseEntry, BaseLine) VALUES
    (1, 0, 0, 'A1', 4, 4, 4, 4, '01', 22, 1, 0);
";

        /// <summary>
        /// The type is appended to the transaction type name (SOI or SOPI here). The optional
        /// shipment fragment goes after the fixed ShipmentID SH-1 and before the orders; that is
        /// where AllowOvership, PickIdNo and Address are passed.
        /// </summary>
        private static string Shipment(string type, string orders, string shipment = "") =>
            $"<Request><Transaction TransactionType=\"Warehouse Shipping Advice {type}\"><Shipment><ShipmentID>SH-1</ShipmentID>{shipment}{orders}</Shipment></Transaction></Request>";

        private static string Order(int docNum, string cardCode, string items) => $"<Order><DocNum>{docNum}</DocNum><CardCode>{cardCode}</CardCode>{items}</Order>";

        /// <summary>
        /// A null baseLine leaves out the BaseLine element entirely, which is how a line tied to no
        /// order line is sent. The warehouse is always 01, and more goes inside the Item, so lots
        /// nest under their line.
        /// </summary>
        private static string Item(string itemCode, double quantity, int? baseLine, string more = "") =>
            $"<Item><ItemCode>{itemCode}</ItemCode><Quantity>{quantity}</Quantity>" + (baseLine == null ? "" : $"<BaseLine>{baseLine}</BaseLine>") + $"<WarehouseCode>01</WarehouseCode>{more}</Item>";

        /// <summary>
        /// number is an element name and a value joined by '=', so "SerialNumber=SN-1" becomes
        /// &lt;SerialNumber&gt;SN-1&lt;/SerialNumber&gt;; one helper serves both batches and
        /// serials.
        /// </summary>
        private static string Lot(string itemCode, string number, double quantity) =>
            $"<Lot><ItemCode>{itemCode}</ItemCode><{number.Split('=')[0]}>{number.Split('=')[1]}</{number.Split('=')[0]}><Quantity>{quantity}</Quantity></Lot>";

        /// <summary>
        /// type is the whole transaction type ("AR Invoice" or "Invoice" here); the header and line
        /// fragments are inserted as given.
        /// </summary>
        private static string Invoice(string type, string header, string lines) =>
            $"<Request><Transaction TransactionType=\"{type}\"><Header>{header}</Header><Lines>{lines}</Lines></Transaction></Request>";

        [Fact]
        public void ShippingAdviceDeliversTheSalesOrderWithPackagesLotsAndFreight()
        {
            // Each test gets its own company built from the seed and disposes of it at the end
            // through using.
            using var company = new TestCompany(Company);
            // With OverrideLotsAllocatedOnSalesOrder set, the request's lot (BT-1 x3) is what
            // ships, although order 10 has BT-1 x4 allocated.
            company.Plugin.Connect(company.ConnectRequest(("OverrideLotsAllocatedOnSalesOrder", "Y")));
            // SOPI with Pack elements: each Pack carries its U_TRC_UCC and the item packed in it.
            var response = company.Plugin.ExportTransactions(TestCompany.Request(Shipment("SOPI", Order(10, "C1",
                "<Pack><U_TRC_UCC>U1</U_TRC_UCC>" + Item("A1", 5, 0) + "</Pack><Pack><U_TRC_UCC>U2</U_TRC_UCC>" + Item("B1", 3, 1, Lot("B1", "BatchNumber=BT-1", 3)) + "</Pack>"))));

            // One Info and one Warning status, both naming delivery 1.
            Assert.Equal("Info|Delivery|1;Warning|Delivery|1", TestCompany.Statuses(response, "StatusSeverity", "TransactionType", "TransactionKey"));
            // Both lines keep order 10 (DocEntry 1) as their base, with its line numbers 0 and 1,
            // and U_TRC_ASNT records SOPI. BaseType 17 is the DocType that the seed's allocation
            // log gives order 10.
            Assert.Equal("C1|SOPI|A1|5|17|1|0;C1|SOPI|B1|3|17|1|1", company.Query(
                "SELECT CardCode, U_TRC_ASNT, ItemCode, Quantity, BaseType, BaseEntry, BaseLine FROM ODLN JOIN DLN1 USING (DocEntry) ORDER BY LineNum"));
            // Packages are numbered 1 and 2 in request order, each with its own UCC.
            Assert.Equal("1|U1|A1|5;2|U2|B1|3", company.Query("SELECT PackageNum, U_TRC_UCC, ItemCode, Quantity FROM DLN7 JOIN DLN8 USING (DocEntry, PackageNum)"));
            // The delivery's batch log takes 3 out of BT-1 (AbsEntry 1), recorded as -3.
            Assert.Equal("B1|1|-3", company.Query("SELECT ITL1.ItemCode, MdAbsEntry, Quantity FROM OITL JOIN ITL1 USING (LogEntry) WHERE DocType = 15"));
            Assert.Equal("1|12.5;2|3;125.5", company.Query("SELECT ExpnsCode, LineTotal FROM DLN3 UNION ALL SELECT ExpnsCode, LineTotal FROM DLN2 WHERE LineNum = 1")
                + ";" + company.Query("SELECT DocTotal FROM ODLN"));
        }

        [Fact]
        public void AdvanceShipNoticeReceivesThePurchaseOrderWithANewBatch()
        {
            using var company = new TestCompany(Company);
            // Purchase order 20 (DocEntry 1) receives 6 of A1 against 10 open, and 6 of B1 under
            // batch BT-9, which is not yet in OBTN.
            company.Connect().ExportTransactions(TestCompany.Request("<Request><Transaction TransactionType=\"Advance Ship Notice SOI\"><Shipment><Order><DocNum>20</DocNum>"
                + "<CardCode>V1</CardCode>" + Item("A1", 6, 0) + Item("B1", 6, 1, Lot("B1", "BatchNumber=BT-9", 6)) + "</Order></Shipment></Transaction></Request>"));

            // The new receipt is DocEntry 2 because the seed's goods receipt 30 holds 1; BaseType
            // 22 is the type that seeded receipt uses for the same order.
            Assert.Equal("A1|6|22|1|0;B1|6|22|1|1", company.Query("SELECT ItemCode, Quantity, BaseType, BaseEntry, BaseLine FROM PDN1 WHERE DocEntry = 2 ORDER BY LineNum"));
            // BT-9 is created as OBTN AbsEntry 2, after BT-1, and its ITL1 row carries 6.
            Assert.Equal("2|BT-9|6", company.Query("SELECT AbsEntry, DistNumber, Quantity FROM OBTN JOIN ITL1 ON MdAbsEntry = AbsEntry WHERE DistNumber = 'BT-9'"));
        }

        // A kit is received through a draft; the response names the goods receipt, not the draft.
        [Fact]
        public void KitAdvanceShipNoticeAnswersWithTheGoodsReceipt()
        {
            using var company = new TestCompany(Company + "INSERT INTO OPOR (DocEntry, DocNum, CardCode) VALUES (2, 21, 'V1');"
                + "INSERT INTO POR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, PriceBefDi, Price, WhsCode, TreeType) VALUES (2, 0, 0, 'K1', 1, 1, 30, 30, '01', 'S'), (2, 1, 1, 'A1', 2, 2, 0, 0, '01', 'I');");
            var response = company.Connect().ExportTransactions(TestCompany.Request("<Request><Transaction TransactionType=\"Advance Ship Notice SOI\"><Shipment><Order><DocNum>21</DocNum>"
                + "<CardCode>V1</CardCode>" + Item("K1", 1, 0) + "</Order></Shipment></Transaction></Request>"));

            // Both keys are 31, the DocNum that follows the seeded receipt 30.
            Assert.Equal("Info|Status OK|31|31", TestCompany.Statuses(response));
            // Kit and component lines both sit on receipt DocNum 31. The trailing 0 counts ODRF
            // rows, so no draft is left behind.
            Assert.Equal("31|K1;31|A1|0", company.Query("SELECT DocNum, ItemCode FROM OPDN JOIN PDN1 USING (DocEntry) WHERE DocEntry = 2") + "|" + company.Query("SELECT count(*) FROM ODRF"));
        }

        // The A/R invoice copies the order's freight and the batch allocated on it; based on a
        // delivery (BaseType 15) it closes the delivery line and moves no stock.
        [Theory]
        [InlineData("", "RDR1", "SELECT ExpnsCode, LineTotal FROM INV3 UNION ALL SELECT ExpnsCode, LineTotal FROM INV2 UNION ALL SELECT MdAbsEntry, Quantity FROM ITL1 WHERE LogEntry > 1", "1|12.5;2|3;1|-4")]
        [InlineData("<BaseType>15</BaseType>", "DLN1", "SELECT count(*) FROM OITL WHERE DocType = 13", "0")]
        public void ArInvoiceInvoicesTheOrderOrTheDelivery(string baseType, string baseLines, string query, string expected)
        {
            // Adds delivery 40 (DocEntry 1) with the same two lines as order 10. BaseEntry 1 and
            // BaseLine 1 therefore point at B1 x4 on either the order or the delivery, depending
            // on baseType.
            using var company = new TestCompany(Company + "INSERT INTO ODLN (DocEntry, DocNum, CardCode) VALUES (1, 40, 'C1');"
                + "INSERT INTO DLN1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, PriceBefDi, WhsCode) VALUES (1, 0, 0, 'A1', 5, 5, 10, '01'), (1, 1, 1, 'B1', 4, 4, 20, '01');");
            // Without a BaseType the line is based on the order; the whole open 4 of B1 is
            // invoiced.
            company.Connect().ExportTransactions(TestCompany.Request(Invoice("AR Invoice", "<CardCode>C1</CardCode><U_TRC_ASNT>SOI</U_TRC_ASNT><NumAtCard>INV-1</NumAtCard>",
                $"<Line><ItemCode>B1</ItemCode><Quantity>4</Quantity><UnitPrice>20</UnitPrice><BaseEntry>1</BaseEntry>{baseType}<BaseLine>1</BaseLine></Line>")));

            // baseLines names the base document's line table, so the join reads the invoiced line;
            // its OpenQty falls from 4 to 0 and it closes.
            Assert.Equal("INV-1|B1|4|1|1|0|C", company.Query($"SELECT NumAtCard, INV1.ItemCode, INV1.Quantity, INV1.BaseEntry, INV1.BaseLine, b.OpenQty, b.LineStatus FROM OINV JOIN INV1 USING (DocEntry) "
                + $"JOIN {baseLines} b ON b.DocEntry = INV1.BaseEntry AND b.LineNum = INV1.BaseLine"));
            // First case: freight 1|12.5 and 2|3 are copied, and BT-1 (MdAbsEntry 1) loses 4;
            // LogEntry > 1 skips the seed's allocation log. Second case: no OITL row of DocType 13
            // may exist.
            Assert.Equal(expected, company.Query(query));
        }

        // An invoice of two orders links its unlinked freight to the first order that has it and
        // adds only the second order's freight.
        [Fact]
        public void ArInvoiceOfTwoOrdersLinksItsFreightOnce()
        {
            // Order 12 (DocEntry 3) for C1 has A1 x2 and its own freight, expense 1 at 5.
            using var company = new TestCompany(Company + "INSERT INTO ORDR (DocEntry, DocNum, CardCode) VALUES (3, 12, 'C1');"
                + "INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, InvQty, PriceBefDi, Price, WhsCode, TreeType) VALUES (3, 0, 0, 'A1', 2, 2, 2, 10, 10, '01', 'N');"
                + "INSERT INTO RDR3 (DocEntry, LineNum, ExpnsCode, Comments, DistrbMthd, LineTotal) VALUES (3, 0, 1, 'Freight', 'Q', 5);");
            // The header sends expense 1 at 12.5 with no base, matching order 10's freight.
            company.Connect().ExportTransactions(TestCompany.Request(Invoice("AR Invoice", "<CardCode>C1</CardCode><U_TRC_ASNT>SOI</U_TRC_ASNT><AdditionalExpenses><ExpenseCode>1</ExpenseCode><LineTotal>12.5</LineTotal></AdditionalExpenses>",
                "<Line><ItemCode>A1</ItemCode><Quantity>5</Quantity><BaseEntry>1</BaseEntry><BaseLine>0</BaseLine></Line><Line><ItemCode>A1</ItemCode><Quantity>2</Quantity><BaseEntry>3</BaseEntry><BaseLine>0</BaseLine></Line>")));

            Assert.Equal("1|12.5|1|0;1|5|3|0", company.Query("SELECT ExpnsCode, LineTotal, BaseAbsEnt, BaseLnNum FROM INV3 ORDER BY LineNum"));
        }

        // The A/P invoice is based on the purchase order, or in the PO/GRPO/Inv flow on its goods receipt.
        [Theory]
        [InlineData("", "22|1|0|6|O")]
        [InlineData("PO/GRPO/Inv", "20|1|0|10|C")]
        public void ApInvoiceInvoicesThePurchaseOrderOrItsGoodsReceipt(string flow, string expected)
        {
            using var company = new TestCompany(Company);
            // APflow picks the base: empty for the purchase order, PO/GRPO/Inv for its goods
            // receipt.
            company.Plugin.Connect(company.ConnectRequest(("APflow", flow)));
            company.Plugin.ExportTransactions(TestCompany.Request(Invoice("Invoice", "<CardCode>V1</CardCode><DocNum>20</DocNum><NumAtCard>AP-1</NumAtCard>",
                "<Line><ItemCode>A1</ItemCode><Quantity>4</Quantity><UnitPrice>3</UnitPrice><BaseLine>0</BaseLine></Line>")));

            // Price is 4 from the base line, not the request's UnitPrice 3. Default flow: based on
            // 22/1/0, the order line's open quantity goes 10 - 4 = 6 and the receipt line stays O.
            // PO/GRPO/Inv: based on 20/1/0, the order line stays at 10 and the receipt line
            // closes.
            Assert.Equal("AP-1|A1|4|4|" + expected, company.Query("SELECT NumAtCard, ItemCode, Quantity, Price, BaseType, BaseEntry, BaseLine, "
                + "(SELECT OpenQty FROM POR1 WHERE LineNum = 0), (SELECT LineStatus FROM PDN1) FROM OPCH JOIN PCH1 USING (DocEntry)"));
        }

        // A request for two customers' orders makes one delivery a customer.
        [Fact]
        public void ShippingAdviceSplitsByCustomer()
        {
            using var company = new TestCompany(Company);
            company.Connect().ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("A1", 2, 0)) + Order(11, "C2", Item("A1", 3, 0)))));

            // Two deliveries, each based on its own order's DocEntry, 1 and 2.
            Assert.Equal("C1|A1|2|1;C2|A1|3|2", company.Query("SELECT CardCode, ItemCode, Quantity, BaseEntry FROM ODLN JOIN DLN1 USING (DocEntry) ORDER BY DocEntry"));
        }

        // Over-shipment, a line that is not on the order, a lot quantity more or less than the line
        // and a serial item without serials are refused; nothing is added.
        [Theory]
        [InlineData(10, "C1", "A1|6|0|", "Quantity shipped exceeds the remaining quantity.")]
        [InlineData(10, "C1", "A2|1|0|", "Quantity shipped exceeds the remaining quantity.")]
        [InlineData(10, "C1", "B1|4|1|BatchNumber=BT-1|3", "Quantity mismatch for Item B1 between item quantity and batch quantity.")]
        [InlineData(11, "C2", "S1|2|1|SerialNumber=SN-1|1", "Quantity mismatch for Item S1 between item quantity and serial/lot quantity.")]
        public void BadShippingAdviceLeavesItsErrorAndNoDelivery(int order, string cardCode, string line, string error)
        {
            using var company = new TestCompany(Company);
            company.Plugin.Connect(company.ConnectRequest(("OverrideLotsAllocatedOnSalesOrder", "Y")));
            // line packs item|quantity|base line|lot spec|lot quantity. An empty lot spec sends no
            // Lot, and then l[4] is never parsed.
            string[] l = line.Split('|');
            var response = company.Plugin.ExportTransactions(TestCompany.Request(Shipment("SOI", Order(order, cardCode,
                Item(l[0], double.Parse(l[1]), int.Parse(l[2]), l[3] == "" ? "" : Lot(l[0], l[3], double.Parse(l[4])))))));

            // The status string must begin with Error followed by the expected message.
            Assert.StartsWith("Error|" + error, TestCompany.Statuses(response, "StatusSeverity", "StatusMessage"));
            Assert.Equal("0|5|2", company.Query("SELECT count(*), (SELECT OpenQty FROM RDR1 WHERE LineNum = 0 AND DocEntry = 1), (SELECT count(*) FROM OSRI WHERE Status = 0) FROM ODLN"));
        }

        // After a partial delivery only the open quantity is left to ship.
        [Fact]
        public void ShippingMoreThanIsLeftAfterAPartialDeliveryIsRefused()
        {
            using var company = new TestCompany(Company);
            company.Connect().ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("A1", 2, 0)))));
            // 4 is more than the 3 left.
            var response = company.Plugin.ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("A1", 4, 0)))));

            Assert.StartsWith("Error|Quantity shipped exceeds the remaining quantity.", TestCompany.Statuses(response, "StatusSeverity", "StatusMessage"));
            // Only the first delivery exists.
            Assert.Equal("1", company.Query("SELECT count(*) FROM ODLN"));
        }

        // With over-shipment allowed the order line closes, and a line without a base line is shipped
        // unlinked.
        [Fact]
        public void AllowedOverShipmentClosesTheOrderLine()
        {
            using var company = new TestCompany(Company);
            // A1 x7 exceeds the 5 open, but AllowOvership Y permits it; A2 is sent with no
            // BaseLine.
            company.Connect().ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("A1", 7, 0) + Item("A2", 1, null)), "<AllowOvership>Y</AllowOvership>")));

            // A2's BaseEntry is empty, so that line is unlinked.
            Assert.Equal("A1|7|1;A2|1|", company.Query("SELECT ItemCode, Quantity, BaseEntry FROM DLN1 ORDER BY LineNum"));
            // The open quantity reads 0, not 5 - 7, and the line is closed.
            Assert.Equal("0|C", company.Query("SELECT OpenQty, LineStatus FROM RDR1 WHERE DocEntry = 1 AND LineNum = 0"));
        }

        // A kit goes through a draft that becomes the delivery (or stays a draft with Create945Draft);
        // the serials come from the request, by internal or (UniqSerNum 'M') manufacturer number.
        [Theory]
        [InlineData("N", "N", "SN-2", "DLN1", "S1,K1,A1|2|1|0")]
        [InlineData("M", "N", "M-2", "DLN1", "S1,K1,A1|2|1|0")]
        [InlineData("N", "Y", "SN-2", "DRF1", "S1,K1,A1||2|1")]
        public void KitShipsThroughADraft(string unique, string createDraft, string serial, string lines, string expected)
        {
            // With UniqSerNum 'M', the manufacturer number M-2 identifies serial 2.
            using var company = new TestCompany(Company + $"UPDATE OADM SET UniqSerNum = '{unique}';");
            company.Plugin.Connect(company.ConnectRequest(("OverrideLotsAllocatedOnSalesOrder", "Y"), ("Create945Draft", createDraft)));
            company.Plugin.ExportTransactions(TestCompany.Request(Shipment("SOI", Order(11, "C2", Item("S1", 1, 1, Lot("S1", "SerialNumber=" + serial, 1)) + Item("K1", 1, 2)))));

            // Delivery cases: lines S1, K1 and component A1; serial AbsEntry 2 is logged; S1's
            // open quantity drops from 2 to 1; no draft remains. With Create945Draft Y, the draft
            // stays (count 1), no serial is logged, and 2 stay open.
            Assert.Equal(expected, company.Query("SELECT group_concat(ItemCode), (SELECT MdAbsEntry FROM ITL1 WHERE LogEntry > 1), (SELECT OpenQty FROM RDR1 WHERE DocEntry = 2 AND LineNum = 1), "
                + $"(SELECT count(*) FROM ODRF) FROM {lines} GROUP BY DocEntry"));
        }

        // Bin allocation takes the picked bins of the pick list and moves their stock.
        [Fact]
        public void ShippingAdviceAllocatesThePickListsBins()
        {
            using var company = new TestCompany(Company);
            // Bin allocation is switched on for this connection only.
            company.Plugin.Connect(company.ConnectRequest(("EnableBinAllocation", "Y")));
            company.Plugin.ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("A1", 5, 0)), "<PickIdNo>1</PickIdNo>")));

            // One delivery line, and bin 1's 100 of A1 fall to 95.
            Assert.Equal("1|95", company.Query("SELECT count(*), (SELECT OnHandQty FROM OIBQ) FROM DLN1"));
        }

        // A bill-to Address given as text replaces the customer's bill-to; the ship-to is kept.
        [Fact]
        public void ShippingAdviceWritesTheGivenBillToAddress()
        {
            // C1 gets default ship-to MAIN and bill-to HQ, each with a CRD1 address.
            using var company = new TestCompany(Company + "UPDATE OCRD SET ShipToDef = 'MAIN', BillToDef = 'HQ' WHERE CardCode = 'C1';"
                + "INSERT INTO CRD1 (CardCode, Address, AdresType, Street) VALUES ('C1', 'MAIN', 'S', '1 Main St'), ('C1', 'HQ', 'B', '2 Head St');");
            var response = company.Connect().ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("A1", 5, 0)), "<Address>Cust One, 9 Bill Rd</Address>")));

            Assert.Equal("Info|Delivery|1;Warning|Delivery|1", TestCompany.Statuses(response, "StatusSeverity", "TransactionType", "TransactionKey"));
            // Address holds the given text, ShipToCode stays MAIN and PayToCode is empty, so HQ is
            // not used.
            Assert.Equal("Cust One, 9 Bill Rd|MAIN|", company.Query("SELECT Address, ShipToCode, PayToCode FROM ODLN"));
        }

        // A kit packed on a 945 packs all its components, down through a kit inside it: K2 (K1 x2, A2 x1)
        // shipped twice packs K1 x4, K1's A1 x8 and A2 x2.
        [Fact]
        public void PackedKitInAKitPacksEveryComponent()
        {
            using var company = new TestCompany(Company + "INSERT INTO OITM (ItemCode, ItemName, ManBtchNum, ManSerNum, InvntItem) VALUES ('K2', 'Kit Pack', 'N', 'N', 'N');"
                + "INSERT INTO OITT (Code, TreeType, Qauntity) VALUES ('K2', 'S', 1); INSERT INTO ITT1 (Father, ChildNum, Code, Quantity) VALUES ('K2', 0, 'K1', 2), ('K2', 1, 'A2', 1);"
                + "INSERT INTO ORDR (DocEntry, DocNum, CardCode) VALUES (3, 12, 'C2'); INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, InvQty, PriceBefDi, Price, WhsCode, TreeType) VALUES "
                + "(3, 0, 0, 'K2', 2, 2, 2, 40, 40, '01', 'S'), (3, 1, 1, 'K1', 4, 4, 4, 0, 0, '01', 'I'), (3, 2, 2, 'A2', 2, 2, 2, 0, 0, '01', 'I');");
            // Only K2 is named in the request, packed in U1.
            company.Connect().ExportTransactions(TestCompany.Request(Shipment("SOPI", Order(12, "C2", "<Pack><U_TRC_UCC>U1</U_TRC_UCC>" + Item("K2", 2, 0) + "</Pack>"))));

            // Delivery lines follow the order's lines: the kit, then its two components.
            Assert.Equal("K2|2;K1|4;A2|2", company.Query("SELECT ItemCode, Quantity FROM DLN1 ORDER BY LineNum"));
            // K1's own tree (A1 x2) is expanded as well: 4 x 2 = 8 of A1 are packed, although no
            // delivery line has A1.
            Assert.Equal("U1|K2|2;U1|K1|4;U1|A1|8;U1|A2|2", company.Query("SELECT U_TRC_UCC, ItemCode, Quantity FROM DLN7 JOIN DLN8 USING (DocEntry, PackageNum)"));
        }

        // Without an override a line takes from the order's batch allocations only what it ships,
        // a fractional quantity too: 2.5 of B1 allocated as BT-1 x2 and BT-2 x2 takes 2 and 0.5.
        [Fact]
        public void ShippingAdviceTakesFromTheBatchAllocationsOnlyWhatItShips()
        {
            using var company = new TestCompany(Company + "UPDATE ITL1 SET AllocQty = 2; INSERT INTO OBTN (AbsEntry, ItemCode, SysNumber, DistNumber) VALUES (2, 'B1', 2, 'BT-2');"
                + "INSERT INTO ITL1 (LogEntry, ItemCode, MdAbsEntry, SysNumber, AllocQty) VALUES (1, 'B1', 2, 2, 2);");
            // Connect() passes no override option, so the order's allocations decide the batches.
            company.Connect().ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("B1", 2.5, 1)))));

            // 2 comes from BT-1 and the remaining 0.5 from BT-2, each logged as a negative
            // quantity.
            Assert.Equal("1|-2;2|-0.5", company.Query("SELECT MdAbsEntry, Quantity FROM OITL JOIN ITL1 USING (LogEntry) WHERE DocType = 15 ORDER BY MdAbsEntry"));
        }

        // Two rows of one batch for one line are summed with their fractions.
        [Fact]
        public void ShippingAdviceSumsFractionalRowsOfOneBatch()
        {
            using var company = new TestCompany(Company);
            company.Plugin.Connect(company.ConnectRequest(("OverrideLotsAllocatedOnSalesOrder", "Y")));
            // Two lots of BT-1 at 1.5 each; their total of 3 matches the line quantity.
            company.Plugin.ExportTransactions(TestCompany.Request(Shipment("SOI", Order(10, "C1", Item("B1", 3, 1, Lot("B1", "BatchNumber=BT-1", 1.5) + Lot("B1", "BatchNumber=BT-1", 1.5))))));

            // A single row of -3, not two rows of -1.5.
            Assert.Equal("1|-3", company.Query("SELECT MdAbsEntry, Quantity FROM OITL JOIN ITL1 USING (LogEntry) WHERE DocType = 15"));
        }

        // A bad request to each of the other jobs leaves its error and no document.
        [Theory]
        [InlineData("<Request><Transaction TransactionType=\"Advance Ship Notice SOI\"><Shipment><Order><DocNum>99</DocNum><CardCode>V1</CardCode></Order></Shipment></Transaction></Request>",
            "OPDN", "Purchase order 99 does not exist.")]
        [InlineData("<Request><Transaction TransactionType=\"Invoice\"><Header><CardCode>V1</CardCode><DocNum>99</DocNum></Header><Lines><Line><ItemCode>A1</ItemCode></Line></Lines></Transaction></Request>",
            "OPCH", "Purchase order 99 does not exist.")]
        [InlineData("<Request><Transaction TransactionType=\"AR Invoice\"><Header><CardCode>C1</CardCode><U_TRC_ASNT>SOI</U_TRC_ASNT></Header><Lines><Line><ItemCode>A1</ItemCode><BaseEntry>1</BaseEntry></Line><Line><ItemCode>A2</ItemCode></Line></Lines></Transaction></Request>",
            "OINV", "BaseEntry is required for every line.")]
        public void BadRequestLeavesItsErrorAndNoDocument(string request, string table, string error)
        {
            using var company = new TestCompany(Company);
            var response = company.Connect().ExportTransactions(TestCompany.Request(request));

            // Equal rather than StartsWith: the status must be exactly this error.
            Assert.Equal("Error|" + error, TestCompany.Statuses(response, "StatusSeverity", "StatusMessage"));
            // DocEntry > 1 allows for the goods receipt seeded in OPDN; OPCH and OINV have no
            // seeded rows.
            Assert.Equal("0", company.Query($"SELECT count(*) FROM {table} WHERE DocEntry > 1"));
        }
    }
}
