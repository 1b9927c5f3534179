/*
 * These tests check how the plug-in imports SAP documents. Each test builds a TestCompany from the
 * shared Company script, sometimes with extra rows, and connects. Some tests store partner
 * settings with Partner. Import then sends one ImportBatch request carrying every TransactionKey,
 * and Values compares the text of the selected XPath nodes, joined by '|'. Because an XPath union
 * returns nodes in document order, the expected strings interleave header, line and pack values
 * document by document.
 */
using System.Linq;
using System.Xml;
using Xunit;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// Documents out of SAP by the TransactionKey values that GetTransactionList gives, through
    /// ImportTransactions in ImportBatch mode.
    /// </summary>
    public class ImportTests
    {
        // Customer C1 and vendor V1; items A1, A2 and the sales kit K1 (2 x A1). Invoices 301 and 302 for
        // PO-1 and draft invoice 1; credit memo 401; deliveries 201 (A1 x 2 and A2 x 1 in box 1) and 202
        // for PO-1; sales order 101 (K1 with its component line A1, both on pick list 1); purchase order
        // 501 with a text after line 0; transfer request 601 from 01 to 02 on pick list 2.
        private const string Company = @"
INSERT INTO OCRD (CardCode, CardName, CardType) VALUES ('C1', 'Cust One', 'C'), ('V1', 'Vendor One', 'S');
INSERT INTO OITM (ItemCode, ItemName) VALUES ('A1', 'Widget'), ('A2', 'Gadget'), ('K1', 'Kit');
INSERT INTO OITT (Code, TreeType, Qauntity) VALUES ('K1', 'S', 1);
INSERT INTO ITT1 (Father, ChildNum, Code, Quantity, Warehouse, Type) VALUES ('K1', 0, 'A1', 2, '01', 4);
INSERT INTO OSTC (Code, Name, Rate) VALUES ('T5', 'Tax five', 5);
INSERT INTO OINV (DocEntry, DocNum, CardCode, CardName, U_TRC_PONm) VALUES (1, 301, 'C1', 'Cust One', 'PO-1'), (2, 302, 'C1', 'Cust One', 'PO-1');
INSERT INTO INV1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price, TaxCode) VALUES (1, 0, 0, 'A1', 2, 10, 'T5'), (2, 0, 0, 'A1', 3, 10, 'T5'), (2, 1, 1, 'A2', 1, 20, 'T5');
INSERT INTO ODRF (DocEntry, DocNum, ObjType, CardCode, CardName, U_TRC_PONm) VALUES (1, 1, 13, 'C1', 'Cust One', 'PO-1');
INSERT INTO DRF1 (DocEntry, LineNum, VisOrder, ObjType, ItemCode, Quantity, Price) VALUES (1, 0, 0, 13, 'A2', 4, 20);
INSERT INTO ORIN (DocEntry, DocNum, CardCode, CardName) VALUES (1, 401, 'C1', 'Cust One');
INSERT INTO RIN1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price) VALUES (1, 0, 0, 'A2', 1, 20);
INSERT INTO ODLN (DocEntry, DocNum, CardCode, CardName, U_TRC_PONm, U_TRC_ASNT) VALUES (1, 201, 'C1', 'Cust One', 'PO-1', 'SOIP'), (2, 202, 'C1', 'Cust One', 'PO-1', 'SOIP');
INSERT INTO DLN1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price) VALUES (1, 0, 0, 'A1', 2, 10), (1, 1, 1, 'A2', 1, 20), (2, 0, 0, 'A2', 1, 20);
INSERT INTO DLN7 (DocEntry, PackageNum, PackageTyp) VALUES (1, 1, 'Box');
INSERT INTO DLN8 (DocEntry, PackageNum, ItemCode, Quantity) VALUES (1, 1, 'A1', 2), (1, 1, 'A2', 1);
INSERT INTO ORDR (DocEntry, DocNum, CardCode, CardName, U_TRC_3PL) VALUES (1, 101, 'C1', 'Cust One', 'TPL');
INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, OpenQty, Price, TreeType, PickIdNo) VALUES (1, 0, 0, 'K1', 1, 1, 30, 'S', 1), (1, 1, 1, 'A1', 2, 2, 0, 'I', 1);
INSERT INTO OPOR (DocEntry, DocNum, CardCode, CardName) VALUES (1, 501, 'V1', 'Vendor One');
INSERT INTO POR1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price) VALUES (1, 0, 0, 'A1', 5, 4);
INSERT INTO POR10 (DocEntry, LineSeq, AftLineNum, LineText) VALUES (1, 0, 0, 'Rush');
INSERT INTO OWTQ (DocEntry, DocNum, Filler, ToWhsCode, CardCode) VALUES (1, 601, '01', '02', 'C1');
INSERT INTO WTQ1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, WhsCode, FromWhsCod) VALUES (1, 0, 0, 'A2', 3, '02', '01');
INSERT INTO OPKL (AbsEntry, Name, OwnerCode) VALUES (1, 'Order pick', 1), (2, 'Transfer pick', 1);
INSERT INTO PKL1 (AbsEntry, PickEntry, OrderEntry, OrderLine, BaseObject, RelQtty) VALUES (1, 0, 1, 0, 17, 1), (1, 1, 1, 1, 17, 2), (2, 0, 1, 0, 1250000001, 3);
";

        /// <summary>
        /// Each argument is "Type|Key", and the key is the text after the first '|'. For example,
        /// "Invoice|1-Draft-INV" becomes &lt;Value
        /// TransactionType="Invoice"&gt;1-Draft-INV&lt;/Value&gt;, and every such Value goes into
        /// the one TransactionKey filter.
        /// </summary>
        private static XmlNode Import(TestCompany company, params string[] typeAndKeys)
        {
            string values = string.Concat(typeAndKeys.Select(v => $"<Value TransactionType=\"{v.Split('|')[0]}\">{v.Split('|')[1]}</Value>"));
            // All keys go into a single request, so one ImportTransactions call sees them
            // together; the consolidation tests depend on this.
            return company.Plugin.ImportTransactions(TestCompany.Request(
                $"<Request ProcessingMode=\"ImportBatch\"><Parameters><Parameter Type=\"Filter\" Name=\"TransactionKey\">{values}</Parameter></Parameters></Request>"));
        }

        /// <summary>
        /// The XPath may be a union such as "a|b", and SelectNodes returns the matches in document
        /// order. An empty match gives an empty string, and a matched empty node adds an empty
        /// field between separators.
        /// </summary>
        private static string Values(XmlNode response, string xpath) =>
            string.Join("|", response.SelectNodes(xpath).Cast<XmlNode>().Select(node => node.InnerText));

        // The partner's settings as "Name=Value;Name=Value".
        private static void Partner(TestCompany company, string key, string settings) =>
            company.Plugin.TransactionConfigurations[key] = "<Parameters>" + string.Concat(settings.Split(';').Select(setting =>
                $"<Parameter Type=\"Configuration\" Name=\"{setting.Split('=')[0]}\">{setting.Split('=')[1]}</Parameter>")) + "</Parameters>";

        /// <summary>
        /// Each row names one key, an XPath union and the expected text. In the invoice row,
        /// TaxAmountLC 1 is 2 x 10 at the 5 % rate of T5. In the delivery row, box 1 holds A1 x 2
        /// and A2 x 1, so each item carries its own Pack. The trailing '|' in the pick ticket row
        /// means OPKL_UDF is present but empty.
        /// </summary>
        [Theory]
        [InlineData("Invoice|1-INV", "//Transaction/@TransactionKey|//Header/DocNum|//Line/ItemCode|//Line/TaxAmountLC", "1-INV|301|A1|1")]
        [InlineData("Credit Memo|1-CM", "//Transaction/@TransactionKey|//Header/DocNum|//Line/ItemCode|//Line/Quantity", "1-CM|401|A2|1")]
        [InlineData("Delivery|1-ASN", "//Transaction/@TransactionKey|//Order/DocNum|//Item/ItemCode|//Item/Pack/PackageTyp|//Item/Pack/Quantity", "1-ASN|201|A1|Box|2|A2|Box|1")]
        [InlineData("Purchase Order Acknowledgement|1-POA", "//Transaction/@TransactionKey|//Line/ItemCode|//Line/LineStatus", "1-POA|K1|O")]
        [InlineData("Warehouse Shipping Order|1-WSO", "//Transaction/@TransactionKey|//Header/Pick|//Line/ItemCode|//Line/RelQtty", "1-WSO|N|K1|1")]
        [InlineData("Pick Tickets|1-PT-WSO", "//Transaction/@TransactionKey|//PickHeader/OPKLOUSR/Name|//Line/ItemCode|//Line/OPKL_UDF", "1-PT-WSO|Order pick|K1|")]
        [InlineData("Purchase Order|1-PO", "//Transaction/@TransactionKey|//Header/DocNum|//Line/ItemCode|//Line/LineText", "1-PO|501|A1|Rush")]
        [InlineData("Warehouse Stock Transfer Shipment Advice|1-TR", "//Transaction/@TransactionKey|//Header/FromWarehouse|//Header/ToWarehouse|//Line/FromWhsCod", "1-TR|01|02|01")]
        [InlineData("Warehouse Stock Transfer Shipment Advice-Pick List|2-TR-PT", "//Transaction/@TransactionKey|//Header/DocNum|//Line/ItemCode|//Line/Quantity", "2-TR-PT|601|A2|3")]
        public void ImportWritesTheDocumentOfEachKindWithItsLines(string typeAndKey, string xpath, string expected)
        {
            // Each test gets its own folder and database, so no test sees another test's rows.
            using var company = new TestCompany(Company);
            company.Connect();
            XmlNode response = Import(company, typeAndKey);

            Assert.Equal(expected, Values(response, xpath));
            // Every Status carries the same TransactionKey as the Transaction it reports on.
            Assert.Equal(response.SelectSingleNode("//Transaction/@TransactionKey").Value, Values(response, "//Status/@TransactionKey"));
        }

        [Fact]
        public void DraftsAreReadFromTheDraftTablesWithTheirKeys()
        {
            using var company = new TestCompany(Company);
            company.Connect();
            // "1-INV" reads the posted tables OINV/INV1, while "1-Draft-INV" reads ODRF/DRF1 for
            // DocEntry 1, even though both have entry 1.
            XmlNode response = Import(company, "Invoice|1-INV", "Invoice|1-Draft-INV");

            // The draft's DocNum comes out as "1-Draft", and its line is A2 from DRF1 rather than
            // the posted A1.
            Assert.Equal("1-INV|301|A1|1-Draft-INV|1-Draft|A2", Values(response, "//Transaction/@TransactionKey|//Header/DocNum|//Line/ItemCode"));
        }

        // With UseWarehouse each document ships from the warehouse of its own lines.
        [Fact]
        public void EachDocumentShipsFromTheWarehouseOfItsLines()
        {
            // The added UPDATE puts invoice 1's line in warehouse 01 (Main) and both of invoice
            // 2's lines in 02 (North).
            using var company = new TestCompany(Company + "INSERT INTO OWHS (WhsCode, WhsName) VALUES ('01', 'Main'), ('02', 'North'); UPDATE INV1 SET WhsCode = CASE DocEntry WHEN 1 THEN '01' ELSE '02' END;");
            // Connects with UseWarehouse=Y layered over the default settings instead of calling
            // company.Connect().
            company.Plugin.Connect(company.ConnectRequest(("UseWarehouse", "Y")));
            XmlNode response = Import(company, "Invoice|1-INV", "Invoice|2-INV");

            Assert.Equal("301|Main|302|North", Values(response, "//Header/DocNum|//Header/ShipFromAddress/WhsName"));
        }

        // Delivery 203 ships its one line of five A1 in two boxes, two in box 1 and three in box 2.
        [Fact]
        public void AnItemPackedInTwoBoxesIsOneItemWithTwoPacks()
        {
            using var company = new TestCompany(Company + @"
INSERT INTO ODLN (DocEntry, DocNum, CardCode, CardName, U_TRC_PONm, U_TRC_ASNT) VALUES (3, 203, 'C1', 'Cust One', 'PO-3', 'SOIP');
INSERT INTO DLN1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price) VALUES (3, 0, 0, 'A1', 5, 10);
INSERT INTO DLN7 (DocEntry, PackageNum, PackageTyp) VALUES (3, 1, 'Box'), (3, 2, 'Box');
INSERT INTO DLN8 (DocEntry, PackageNum, ItemCode, Quantity) VALUES (3, 1, 'A1', 2), (3, 2, 'A1', 3);");
            company.Connect();
            XmlNode response = Import(company, "Delivery|3-ASN");

            // Trace: one Item A1 with quantity 5, then pack 1 with 2 and pack 2 with 3, which in
            // document order reads A1|5|1|2|2|3.
            Assert.Equal("A1|5|1|2|2|3", Values(response, "//Item/ItemCode|//Item/Quantity|//Item/Pack/PackageNum|//Item/Pack/Quantity"));
        }

        // A posted delivery and a draft delivery with the same DocEntry: only the posted one has lots.
        [Fact]
        public void ADraftDeliveryTakesNoLotsOfThePostedDeliveryWithItsDocEntry()
        {
            // The lot rows are logged against DocEntry 2 with DocType 15, which is also the entry
            // of posted delivery 202 and draft delivery 2.
            using var company = new TestCompany(Company + @"
INSERT INTO ODRF (DocEntry, DocNum, ObjType, CardCode, CardName, U_TRC_PONm, U_TRC_ASNT) VALUES (2, 2, 15, 'C1', 'Cust One', 'PO-2', 'SOI');
INSERT INTO DRF1 (DocEntry, LineNum, VisOrder, ObjType, ItemCode, Quantity, Price) VALUES (2, 0, 0, 15, 'A2', 1, 20);
INSERT INTO OBTN (AbsEntry, ItemCode, SysNumber, DistNumber) VALUES (1, 'A2', 1, 'BT-2');
INSERT INTO OITL (LogEntry, ItemCode, DocEntry, DocLine, DocType, StockEff) VALUES (1, 'A2', 2, 0, 15, 1);
INSERT INTO ITL1 (LogEntry, ItemCode, MdAbsEntry, SysNumber, Quantity) VALUES (1, 'A2', 1, 1, -1);");
            company.Connect();
            XmlNode response = Import(company, "Delivery|2-ASN", "Delivery|2-Draft-ASN");

            // Only 2-ASN shows batch BT-2; the draft's A2 item has no BatchNumber.
            Assert.Equal("2-ASN|A2|BT-2|2-Draft-ASN|A2", Values(response, "//Transaction/@TransactionKey|//Item/ItemCode|//Item//BatchNumber"));
        }

        // Two lines of A1 from the same batch in the same quantity: each line has its own log row.
        [Fact]
        public void TwoLinesOfOneBatchInOneQuantityKeepBothLotRows()
        {
            using var company = new TestCompany(Company + @"
INSERT INTO ODLN (DocEntry, DocNum, CardCode, CardName, U_TRC_PONm, U_TRC_ASNT) VALUES (3, 203, 'C1', 'Cust One', 'PO-3', 'SOI');
INSERT INTO DLN1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price) VALUES (3, 0, 0, 'A1', 2, 10), (3, 1, 1, 'A1', 2, 10);
INSERT INTO OBTN (AbsEntry, ItemCode, SysNumber, DistNumber) VALUES (1, 'A1', 1, 'BT-1');
INSERT INTO OITL (LogEntry, ItemCode, DocEntry, DocLine, DocType, StockEff) VALUES (1, 'A1', 3, 0, 15, 1), (2, 'A1', 3, 1, 15, 1);
INSERT INTO ITL1 (LogEntry, ItemCode, MdAbsEntry, SysNumber, Quantity) VALUES (1, 'A1', 1, 1, -2), (2, 'A1', 1, 1, -2);");
            company.Connect();
            XmlNode response = Import(company, "Delivery|3-ASN");

            // Lot[last()] takes the last Lot of each Item. Each of the two lines shows BT-1 with
            // 2, not one lot of 4 or a single shared row.
            Assert.Equal("A1|BT-1|2|A1|BT-1|2", Values(response, "//Item/ItemCode|//Item/Lot[last()]/BatchNumber|//Item/Lot[last()]/LotQuantity"));
        }

        /// <summary>
        /// Row 1: both posted invoices of PO-1 merge under DocEntry 1, and A1's 2 and 3 add to 5.
        /// Row 2: without IncludeDraftDocConso the draft stays a separate document with A2 4, and
        /// no consolidation nodes appear. Row 3: with it, the draft's A2 4 adds to invoice 2's A2
        /// 1, giving 5.
        /// </summary>
        [Theory]
        [InlineData("", new[] { "Invoice|1-INV", "Invoice|2-INV" }, "1|A1|5|A2|1|1-INV|1-INV|2-INV")]
        [InlineData("", new[] { "Invoice|2-INV", "Invoice|1-Draft-INV" }, "2|A1|3|A2|1|1-Draft|A2|4")]
        [InlineData(";IncludeDraftDocConso=Y", new[] { "Invoice|2-INV", "Invoice|1-Draft-INV" }, "2|A1|3|A2|5|2-INV|2-INV|1-Draft-INV")]
        public void InvoicesOfOnePurchaseOrderAreConsolidatedWhereThePartnerAsks(string drafts, string[] keys, string expected)
        {
            using var company = new TestCompany(Company);
            company.Connect();
            // The configuration key is CardCode, then '|', then the transaction type. The drafts
            // text starts with ';' so that it joins as one more setting.
            Partner(company, "C1|Invoice", "ConsolidatedBy=Purchase Order Number" + drafts);
            // The keys array is passed as the params array, so every key goes into the single
            // request.
            XmlNode response = Import(company, keys);

            Assert.Equal(expected, Values(response, "//Header/DocEntry|//Line/ItemCode|//Line/Quantity|//ConsolidatedTransactions/Transaction/@TransactionKey|//ConsolidatedTransaction/TransactionKey"));
        }

        [Fact]
        public void ShipNoticesOfOnePurchaseOrderShareOneShipment()
        {
            using var company = new TestCompany(Company);
            // Ship notices read partner settings only where the company says so.
            company.Plugin.Connect(company.ConnectRequest(("UsePartnerLevelSettings", "Y")));
            // For ship notices the key's type also carries the notice type SOIP, which matches
            // U_TRC_ASNT on deliveries 201 and 202.
            Partner(company, "C1|Advance Ship Notice SOIP", "ConsolidatedBy=Purchase Order Number");
            XmlNode response = Import(company, "Delivery|1-ASN", "Delivery|2-ASN");

            // Only 1-ASN appears as a top-level Transaction, with orders 201 and 202 in its
            // shipment and both keys listed as consolidated.
            Assert.Equal("1-ASN|201|202|1-ASN|2-ASN", Values(response, "ResponseData/Transaction/@TransactionKey|//Shipment/Order/DocNum|//ConsolidatedTransaction/TransactionKey"));
        }

        // Invoice 301 has no kit; invoice 303 bills the kit K1 at no price, which the partner's price list gives.
        [Fact]
        public void KitLinesOfEveryInvoiceTakeTheirPriceFromThePartnersPriceList()
        {
            // Invoice 303 bills K1 at price 0 with its component line A1, also at 0, and the
            // Retail price list gives K1 30.
            using var company = new TestCompany(Company + @"
INSERT INTO OPLN (ListNum, ListName) VALUES (1, 'Retail');
INSERT INTO ITM1 (ItemCode, PriceList, Price) VALUES ('K1', 1, 30);
INSERT INTO OINV (DocEntry, DocNum, CardCode, CardName, U_TRC_PONm) VALUES (3, 303, 'C1', 'Cust One', 'PO-3');
INSERT INTO INV1 (DocEntry, LineNum, VisOrder, ItemCode, Quantity, Price, TreeType) VALUES (3, 0, 0, 'K1', 1, 0, 'S'), (3, 1, 1, 'A1', 2, 0, 'I');");
            company.Connect();
            Partner(company, "C1|Invoice", "PriceListName=Retail");
            XmlNode response = Import(company, "Invoice|1-INV", "Invoice|3-INV");

            // Invoice 301's A1 keeps its own price of 10, K1 takes 30 from Retail, and invoice
            // 303's component line is not written.
            Assert.Equal("A1|10|K1|30", Values(response, "//Line/ItemCode|//Line/Price"));
        }

        [Theory]
        [InlineData(null, "K1")]
        [InlineData("Y", "K1|A1")]
        public void KitComponentLinesAreWrittenOnlyWhenThePartnerIncludesThem(string includeComponents, string expected)
        {
            using var company = new TestCompany(Company);
            company.Connect();
            // The null row stores no partner settings, so the default applies and only the K1 line
            // is written.
            if (includeComponents != null)
                Partner(company, "C1|Purchase Order Acknowledgement", "IncludeComponents=" + includeComponents);

            // Sales order 101's K1 line is written in both cases; A1, its component line, appears
            // only when IncludeComponents is Y.
            Assert.Equal(expected, Values(Import(company, "Purchase Order Acknowledgement|1-POA"), "//Line/ItemCode"));
        }

        [Fact]
        public void ARequestWithoutKeysWritesNothing()
        {
            using var company = new TestCompany(Company);
            // Connect returns the plug-in, so the import runs straight on it in ImportAll mode
            // with an empty Parameters element.
            XmlNode response = company.Connect().ImportTransactions(TestCompany.Request("<Request ProcessingMode=\"ImportAll\"><Parameters/></Request>"));

            // Without any TransactionKey values, ResponseData holds no Transaction and no Status.
            Assert.Equal(string.Empty, response.SelectSingleNode("ResponseData").InnerXml);
        }
    }
}
