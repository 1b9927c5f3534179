/*
 * Each test seeds a fresh TestCompany with the fixture rows below, connects the plug-in, sends one
 * or more transactions built by Transfer or Agreement through ExportTransactions, and then checks
 * both the response's statuses (via TestCompany.Statuses) and the rows written to the company's
 * tables (via TestCompany.Query). Because every test builds and disposes its own company, no test
 * sees another's documents, and the document numbers it expects start again at 1. The transfer
 * tests check the new transfer, its lines, the bin quantities and what stays open on the request.
 * The agreement tests check the agreement, its lines and an order that refers to them.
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
    /// Sales Blanket Agreement (and Purchase Order with CreateBlanketAgreement = Y) and
    /// Warehouse Stock Transfer Receipt Advice into SAP, run through ExportTransactions and checked in
    /// the company's tables.
    /// </summary>
    public class TransferTests
    {
        // Customers C1 and C2; items A1 and batch-managed B1 (batch LOT-1); warehouses 01, 02 and 03
        // (with bin 03-A holding 50 of A1); transfer requests 77 (01 to 02: A1 x 10, B1 x 4), 78 (03 to
        // 02: A1 x 10), 79 (01 to 03: B1 x 4) and 80 (C2, 01 to 02: A1 x 5) with pick list 5 on 78,
        // which picked 6 of A1 from bin 03-A, and on 80, which picked 5.
        private const string Company = @"
INSERT INTO OCRD (CardCode, CardName, CardType) VALUES ('C1', 'Cust One', 'C'), ('C2', 'Cust Two', 'C');
INSERT INTO OITM (ItemCode, ItemName, ManBtchNum) VALUES ('A1', 'Widget', 'N'), ('B1', 'Paint', 'Y');
INSERT INTO OBTN (AbsEntry, ItemCode, SysNumber, DistNumber) VALUES (1, 'B1', 1, 'LOT-1');
INSERT INTO OWHS (WhsCode, WhsName, BinActivat) VALUES ('01', 'Main', 'N'), ('02', 'Store', 'N'), ('03', 'Bins', 'Y');
INSERT INTO OBIN (AbsEntry, WhsCode, BinCode) VALUES (1, '03', '03-A');
INSERT INTO OIBQ (AbsEntry, ItemCode, BinAbs, WhsCode, OnHandQty) VALUES (1, 'A1', 1, '03', 50);
INSERT INTO OITW (ItemCode, WhsCode, OnHand) VALUES ('A1', '01', 50), ('B1', '01', 10), ('A1', '03', 50);
INSERT INTO OWTQ (DocEntry, DocNum, Filler, ToWhsCode, CardCode, CardName) VALUES (1, 77, '01', '02', 'C1', 'Cust One'), (2, 78, '03', '02', 'C1', 'Cust One'),
    (3, 79, '01', '03', 'C1', 'Cust One'), (4, 80, '01', '02', 'C2', 'Cust Two');
INSERT INTO WTQ1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, WhsCode, FromWhsCod) VALUES
    (1, 0, 0, 'A1', 10, 10, '02', '01'), (1, 1, 1, 'B1', 4, 4, '02', '01'), (2, 0, 0, 'A1', 10, 10, '02', '03'),
    (3, 0, 0, 'B1', 4, 4, '03', '01'), (4, 0, 0, 'A1', 5, 5, '02', '01');
INSERT INTO OPKL (AbsEntry, Status) VALUES (5, 'Y');
INSERT INTO PKL1 (AbsEntry, PickEntry, OrderEntry, OrderLine, BaseObject, RelQtty, PickQtty) VALUES (5, 0, 2, 0, 1250000001, 10, 6), (5, 1, 4, 0, 1250000001, 5, 5);
INSERT INTO PKL2 (AbsEntry, PickEntry, ItemCode, SnBEntry, BinAbs, RelQtty, PickQtty) VALUES (5, 0, 'A1', 0, 1, 10, 6);
";

        /// <summary>
        /// ToWarehouse goes after whatever the header holds. It defaults to 02, the target of
        /// requests 77, 78 and 80; the test on request 79 passes 03.
        /// </summary>
        private static string Transfer(string header, string lines, string toWarehouse = "02") =>
            "<Request><Transaction TransactionType=\"Warehouse Stock Transfer Receipt Advice\"><Header>" + header
            + "<ToWarehouse>" + toWarehouse + "</ToWarehouse></Header><Lines>" + lines + "</Lines></Transaction></Request>";

        /// <summary>
        /// The header always starts with CardCode C1. The more text goes after Lines, inside the
        /// Transaction, which is where the Purchase Order case puts CreateBlanketAgreement.
        /// </summary>
        private static string Agreement(string transactionType, string header, string lines, string more = "") =>
            $"<Request><Transaction TransactionType=\"{transactionType}\"><Header><CardCode>C1</CardCode>{header}</Header><Lines>{lines}</Lines>{more}</Transaction></Request>";

        [Fact]
        public void StockTransferReceiptAdviceTransfersTheRequestWithItsBatches()
        {
            using var company = new TestCompany(Company);
            // Each BaseLine is the LineNum of request 77's line. B1 is batch-managed, so its line
            // carries a Lot naming LOT-1 for all 4 units.
            var response = company.Connect().ExportTransactions(TestCompany.Request(Transfer("<DocNum>77</DocNum>",
                "<Line><ItemCode>A1</ItemCode><Quantity>10</Quantity><BaseLine>0</BaseLine></Line>"
                + "<Line><ItemCode>B1</ItemCode><Quantity>4</Quantity><BaseLine>1</BaseLine><Lot><BatchNumber>LOT-1</BatchNumber><Quantity>4</Quantity></Lot></Line>")));

            Assert.Equal("Info|Status OK|1|1", TestCompany.Statuses(response));
            // Only the length of U_TRC_DocLookupID is checked, so any 36-character value passes.
            Assert.Equal("1|01|02|C1|Cust One|36", company.Query("SELECT DocNum, Filler, ToWhsCode, CardCode, CardName, length(U_TRC_DocLookupID) FROM OWTR"));
            // BaseEntry 1 is request 77's DocEntry, and each BaseLine matches the request line
            // that the transfer line receives.
            Assert.Equal("0|A1|10|01|02|1250000001|1|0;1|B1|4|01|02|1250000001|1|1",
                company.Query("SELECT LineNum, ItemCode, Quantity, FromWhsCod, WhsCode, BaseType, BaseEntry, BaseLine FROM WTR1 ORDER BY LineNum"));
        }

        [Fact]
        public void StockTransferByPickListTakesThePickedBinsAndLeavesTheRequestPartlyOpen()
        {
            using var company = new TestCompany(Company);
            // The line names DocEntry 2 (request 78) because the header gives a pick list, not a
            // request, and pick list 5 covers two requests.
            var response = company.Connect().ExportTransactions(TestCompany.Request(Transfer("<PickIdNo>5</PickIdNo>",
                "<Line><DocEntry>2</DocEntry><ItemCode>A1</ItemCode><Quantity>6</Quantity><BaseLine>0</BaseLine></Line>")));

            // Only 6 of the 10 requested are received, so a warning comes before the OK status.
            // Both statuses carry key 1 and id 1.
            Assert.Equal("Warning|Warning: Inventory Transfer Request '78' is partially received.|1|1;Info|Status OK|1|1", TestCompany.Statuses(response));
            // The source warehouse 03 comes from request 78, not from the pick list.
            Assert.Equal("03|A1|6|2", company.Query("SELECT FromWhsCod, ItemCode, Quantity, BaseEntry FROM WTR1"));
            // Bin 03-A held 50 of A1; the 6 picked leave 50 - 6 = 44.
            Assert.Equal("44", company.Query("SELECT OnHandQty FROM OIBQ WHERE BinAbs = 1"));
            // OpenQty falls from 10 to 4, so both the request and its line stay open.
            Assert.Equal("O|4|O", company.Query("SELECT DocStatus, OpenQty, LineStatus FROM OWTQ JOIN WTQ1 USING (DocEntry) WHERE DocNum = 78"));
        }

        // The bin allocation into warehouse 03 names the line's batch.
        [Fact]
        public void StockTransferPutsABatchIntoTheBinThatNamesIt()
        {
            using var company = new TestCompany(Company);
            // Warehouse 03 has bins, so the B1 line also carries a BinAllocation into 03-A that
            // names the same batch.
            var response = company.Connect().ExportTransactions(TestCompany.Request(Transfer("<DocNum>79</DocNum>",
                "<Line><ItemCode>B1</ItemCode><Quantity>4</Quantity><BaseLine>0</BaseLine><Lot><BatchNumber>LOT-1</BatchNumber><Quantity>4</Quantity></Lot>"
                + "<BinAllocation><BinCode>03-A</BinCode><Quantity>4</Quantity><BatchNumber>LOT-1</BatchNumber></BinAllocation></Line>", "03")));

            Assert.Equal("Info|Status OK|1|1", TestCompany.Statuses(response));
            Assert.Equal("01|03|B1|4|3", company.Query("SELECT FromWhsCod, WhsCode, ItemCode, Quantity, BaseEntry FROM WTR1"));
            // The fixture has no B1 row in bin 03-A, so this row and its 4 come only from the
            // transfer.
            Assert.Equal("4", company.Query("SELECT OnHandQty FROM OIBQ WHERE BinAbs = 1 AND ItemCode = 'B1'"));
        }

        // Pick list 5 covers request 78 of C1 and request 80 of C2; the message names no partner.
        [Fact]
        public void StockTransferByPickListGivesEachTransferItsOwnRequestsPartner()
        {
            using var company = new TestCompany(Company);
            // The two lines belong to different requests on the same pick list: 6 of 10 on request
            // 78 and all 5 on request 80.
            var response = company.Connect().ExportTransactions(TestCompany.Request(Transfer("<PickIdNo>5</PickIdNo>",
                "<Line><DocEntry>2</DocEntry><ItemCode>A1</ItemCode><Quantity>6</Quantity><BaseLine>0</BaseLine></Line>"
                + "<Line><DocEntry>4</DocEntry><ItemCode>A1</ItemCode><Quantity>5</Quantity><BaseLine>0</BaseLine></Line>")));

            // The partial-receipt warning for request 78 comes first, so only the closing OK
            // status is matched.
            Assert.EndsWith("Info|Status OK|2|2", TestCompany.Statuses(response));
            // One transfer is made per request, each taking its request's source warehouse and
            // partner: 78 from 03 for C1, and 80 from 01 for C2.
            Assert.Equal("1|03|C1|Cust One;2|01|C2|Cust Two", company.Query("SELECT DocEntry, Filler, CardCode, CardName FROM OWTR ORDER BY DocEntry"));
        }

        [Theory]
        [InlineData("<ItemCode>A1</ItemCode><Quantity>1</Quantity><BaseLine>5</BaseLine>", "Inventory Transfer Request 77 does not contain Line 5.")]
        [InlineData("<ItemCode>B1</ItemCode><Quantity>1</Quantity><BaseLine>0</BaseLine>", "Inventory Transfer Request 77 does not contain B1 or BaseLine mismatched.")]
        [InlineData("<ItemCode>A1</ItemCode><Quantity>11</Quantity><BaseLine>0</BaseLine>", "Quantity for Item A1|BaseLine 0 is over received.")]
        public void StockTransferRefusesALineThatIsNotOnTheRequest(string line, string message)
        {
            using var company = new TestCompany(Company);
            var response = company.Connect().ExportTransactions(TestCompany.Request(Transfer("<DocNum>77</DocNum>",
                "<Line><ItemCode>A1</ItemCode><Quantity>2</Quantity><BaseLine>0</BaseLine></Line><Line>" + line + "</Line>")));

            Assert.StartsWith("Error|", TestCompany.Statuses(response));
            // The error ends in two empty fields because it carries neither TransactionKey nor
            // TransactionID; Statuses turns a missing attribute into an empty string.
            Assert.EndsWith(message + "||", TestCompany.Statuses(response));
            Assert.Equal("0|10", company.Query("SELECT (SELECT COUNT(*) FROM OWTR), OpenQty FROM WTQ1 WHERE DocEntry = 1 AND LineNum = 0"));
        }

        // The start, signing and end dates default to today where the request leaves them out.
        [Theory]
        [InlineData("Sales Blanket Agreement", "")]
        [InlineData("Purchase Order", "<CreateBlanketAgreement>Y</CreateBlanketAgreement>")]
        public void BlanketAgreementIsAddedWithItsLinesAndDefaultDates(string transactionType, string more)
        {
            using var company = new TestCompany(Company);
            // Only StartDate is given, so EndDate and SignDate take their default.
            var response = company.Connect().ExportTransactions(TestCompany.Request(Agreement(transactionType,
                "<U_TRC_ASNT>STANDARD</U_TRC_ASNT><U_TRC_AgreementNo>BA-1</U_TRC_AgreementNo><StartDate>2027-01-01</StartDate>",
                "<Line><ItemNo>A1</ItemNo><PlannedQuantity>500</PlannedQuantity><UnitPrice>12</UnitPrice></Line>"
                + "<Line><ItemNo>B1</ItemNo><PlannedQuantity>40</PlannedQuantity><UnitPrice>7.5</UnitPrice></Line>", more)));

            // Dates come back from Query as text in this yyyy-MM-dd form, so today is formatted to
            // match.
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Equal("Info|Status OK|1|1", TestCompany.Statuses(response));
            // AbsID 1 is the first agreement in a fresh company; the status is A, and the
            // agreement number is copied from U_TRC_AgreementNo.
            Assert.Equal($"1|C1|2027-01-01|{today}|{today}|A|BA-1", company.Query("SELECT AbsID, BpCode, StartDate, EndDate, SignDate, Status, U_TRC_AgreementNo FROM OOAT"));
            // AgrNo ties each line to agreement 1. AgrLineNum counts from 0 in request order, and
            // the 7.5 prints with a dot because Query uses the invariant culture.
            Assert.Equal("1|0|A1|500|12;1|1|B1|40|7.5", company.Query("SELECT AgrNo, AgrLineNum, ItemCode, PlanQty, UnitPrice FROM OAT1 ORDER BY AgrLineNum"));
        }

        [Fact]
        public void ALaterSalesOrderRefersToTheAgreementLines()
        {
            using var company = new TestCompany(Company);
            var plugin = company.Connect();
            plugin.ExportTransactions(TestCompany.Request(Agreement("Sales Blanket Agreement", "<U_TRC_AgreementNo>BA-7</U_TRC_AgreementNo>",
                "<Line><ItemNo>A1</ItemNo><PlannedQuantity>500</PlannedQuantity></Line><Line><ItemNo>B1</ItemNo><PlannedQuantity>40</PlannedQuantity></Line>")));
            // The header names BA-7 through TRC_AgreementNo; the single line orders 3 of B1.
            plugin.ExportTransactions(TestCompany.Request(Agreement("Purchase Order",
                "<U_TRC_ASNT>STANDARD</U_TRC_ASNT><NumAtCard>PO-8</NumAtCard><TRC_AgreementNo>BA-7</TRC_AgreementNo>",
                "<Line><ItemCode>B1</ItemCode><Quantity>3</Quantity><UnitPrice>7</UnitPrice><WarehouseCode>01</WarehouseCode></Line>")));

            Assert.Equal("B1|1|1", company.Query("SELECT ItemCode, AgrNo, AgrLnNum FROM RDR1"));
        }
    }
}
