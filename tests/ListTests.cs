/*
 * Checks the plugin's transaction, item, partner and address lists against one small seeded
 * company, under both the MSSQL2016 and HANADB sql types. Every test goes through List, which
 * builds a new TestCompany from the Company script, connects, sends a filter request built from
 * "Name=Value|..." parameters and parses the XML reply. Keys and Rows flatten that reply into
 * ordinally sorted strings, so the assertions do not depend on the order of the reply. Seed dates
 * and date filters are offsets from today through Day, so the expected keys stay the same whatever
 * day the tests run.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;
using Plugin = Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// GetTransactionList, GetItemList, GetPartnerList and GetAddressList on a
    /// small company, with the filters their requests carry.
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// Gives today shifted by the offset, as yyyy-MM-dd text: Day(0) is today and Day(-5) is
        /// five days earlier. This is the form the seed inserts and the date filters both use.
        /// </summary>
        private static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        // Invoice 301 (C1, open, item, due today, UPS_Red, UDF1 HOLIDAY, ship-to Main Street), invoice 302 (C2, closed,
        // service, due in 30 days), draft invoice 1 (C1), order 101 (C2, 3PL 3PLA, due tomorrow), delivery 201 without
        // ASN, credit memo 401, purchase order 501 (V1), transfer request 601 to 02, pick list 1 of order 101 and pick
        // list 2 of the transfer request.
        private static readonly string Company = $@"
INSERT INTO OCRD (CardCode, CardName, CardType, FatherCard) VALUES ('C1', 'Cust One', 'C', NULL), ('C2', 'Cust Two', 'C', 'C1'), ('V1', 'Vendor One', 'S', NULL);
INSERT INTO CRD1 (CardCode, Address, AdresType, Street, Block, City, State, ZipCode, Country) VALUES
    ('C1', 'Bill', 'B', 'Main St', NULL, 'Town', 'CA', '90000', 'US'), ('C1', 'Ship1', 'S', 'Main St', 'Dock 2', 'Town', 'CA', '90000', 'US'),
    ('C2', 'Store', 'S', 'Elm St', NULL, 'City', 'OR', '97000', 'US'), ('V1', 'Plant', 'S', 'Mill Rd', NULL, 'Mill', 'WA', '98000', 'US');
INSERT INTO OITB (ItmsGrpCod, ItmsGrpNam) VALUES (100, 'Items'), (101, 'Paints');
INSERT INTO OITM (ItemCode, ItemName, ItemType, ItmsGrpCod, CodeBars) VALUES ('A1', 'Widget', 'I', 100, '0001'), ('B1', 'Paint', 'I', 101, NULL), ('L1', 'Labor', 'L', 100, NULL);
INSERT INTO OSHP (TrnspCode, TrnspName) VALUES (1, 'UPS_Red');
INSERT INTO OINV (DocEntry, DocNum, DocStatus, DocType, DocDate, DocDueDate, CardCode, DocTotal, TrnspCode, U_TRC_UDF1) VALUES
    (1, 301, 'O', 'I', '{Day(-5)}', '{Day(0)}', 'C1', 100.5, 1, 'HOLIDAY'), (2, 302, 'C', 'S', '{Day(-1)}', '{Day(30)}', 'C2', 20, NULL, NULL);
INSERT INTO INV12 (DocEntry, StreetS) VALUES (1, 'Main Street'), (2, 'Elm Street');
INSERT INTO ODRF (DocEntry, DocNum, ObjType, DocDate, DocDueDate, CardCode, DocTotal) VALUES (1, 1, 13, '{Day(-1)}', '{Day(10)}', 'C1', 5);
INSERT INTO ORDR (DocEntry, DocNum, DocDate, DocDueDate, CardCode, DocTotal, U_TRC_3PL) VALUES (1, 101, '{Day(-1)}', '{Day(1)}', 'C2', 50, '3PLA');
INSERT INTO ODLN (DocEntry, DocNum, DocDate, CardCode, DocTotal, U_TRC_ASNT) VALUES (1, 201, '{Day(-1)}', 'C1', 7, 'No ASN');
INSERT INTO ORIN (DocEntry, DocNum, DocDate, CardCode, DocTotal) VALUES (1, 401, '{Day(-1)}', 'C1', 8);
INSERT INTO OPOR (DocEntry, DocNum, DocDate, CardCode, DocTotal) VALUES (1, 501, '{Day(-1)}', 'V1', 9);
INSERT INTO OWTQ (DocEntry, DocNum, DocDate, ToWhsCode) VALUES (1, 601, '{Day(-1)}', '02');
INSERT INTO WTQ1 (DocEntry, LineNum, WhsCode) VALUES (1, 0, '02');
INSERT INTO OPKL (AbsEntry, PickDate, Status) VALUES (1, '{Day(0)}', 'R'), (2, '{Day(0)}', 'R');
INSERT INTO PKL1 (AbsEntry, PickEntry, OrderEntry, BaseObject) VALUES (1, 0, 1, 17), (2, 0, 1, 1250000001);
";

        /// <summary>
        /// Keys for Document Type=All, sorted ordinally and space-separated as Keys builds them.
        /// Each key starts with the document's entry number: invoice entries 1 and 2 give 1-INV and
        /// 2-INV, and pick list 2 gives 2-TR-PT. In ordinal order "1-ASN-ALT" precedes "1-CM" ('A'
        /// &lt; 'C'), and "1-INV" precedes "1-INV-ALT" because it is a prefix of it.
        /// </summary>
        private const string All = "1-ASN-ALT 1-CM 1-Draft-INV 1-Draft-INV-ALT 1-INV 1-INV-ALT 1-PO 1-POA 1-PT-WSO 1-TR 1-WSO 2-INV 2-INV-ALT 2-TR-PT";

        // Runs a list operation on a fresh company; parameters are "Name=Value" separated by '|'.
        private static XElement List(Func<Plugin, XmlNode, XmlNode> operation, string parameters, string sqlType = "MSSQL2016")
        {
            // A new company per call keeps one test's writes from reaching another; the using
            // disposes it when List returns.
            using var company = new TestCompany(Company, sqlType);
            // OuterXml is read and parsed before the company is disposed, so the XElement returned
            // does not depend on the company.
            return XElement.Parse(operation(company.Connect(), TestCompany.FilterRequest("Production", parameters)).OuterXml);
        }

        /// <summary>
        /// Only elements named row with no child of the same name count, so a wrapper that shares
        /// the name of its rows is skipped. Child values are joined with '|' in document order, so
        /// an empty element leaves an empty field: B1 has no bar code and gives "I|B1|Paint|". No
        /// rows gives "".
        /// </summary>
        private static string Rows(XElement response, string row) =>
            string.Join(";", response.Element("ResponseData").Descendants(row).Where(r => !r.Elements(row).Any()).Select(r => string.Join("|", r.Elements().Select(e => e.Value))).OrderBy(r => r, StringComparer.Ordinal));

        /// <summary>
        /// Searches the whole reply; with no TransactionKey the result is "", which the empty
        /// expectations below rely on.
        /// </summary>
        private static string Keys(XElement response) =>
            string.Join(" ", response.Descendants("TransactionKey").Select(k => k.Value).OrderBy(k => k, StringComparer.Ordinal));

        /// <summary>
        /// The same expectations have to hold for both sql types.
        /// </summary>
        [Theory]
        [InlineData("MSSQL2016")]
        [InlineData("HANADB")]
        public void TransactionListGivesEveryKindOfDocumentWithItsKey(string sqlType)
        {
            var response = List((p, r) => p.GetTransactionList(r), "Document Type=All", sqlType);

            // Compared as one exact string, so a missing kind of document or an extra one fails
            // the test.
            Assert.Equal(All, Keys(response));
            // Row fields are type, key, number, document date with a midnight time, total and card
            // code.
            Assert.Contains($"Invoice|1-INV|301|{Day(-5)}T00:00:00|100.5|C1", Rows(response, "Transactions"));
            // The draft shows "1-Draft" as its number where a posted document shows its DocNum.
            Assert.Contains($"Invoice|1-Draft-INV|1-Draft|{Day(-1)}T00:00:00|5|C1", Rows(response, "Transactions"));
            // The transfer request is seeded with no CardCode and no DocTotal, so the total reads
            // 0 and the last field is its target warehouse, 02.
            Assert.Contains($"Warehouse Stock Transfer Shipment Advice|1-TR|601|{Day(-1)}T00:00:00|0|02", Rows(response, "Transactions"));
            Assert.Equal("Transaction Successful", response.Element("ResponseStatus").Element("Status").Attribute("StatusMessage").Value);
        }

        /// <summary>
        /// Worked cases on the seed. DocumentDate {-5}..{-2} keeps invoice 301 (dated -5) and drops
        /// 302 and the draft (both -1). ShipDate {0}..{10} keeps 301 (due today) and the draft (due
        /// in 10) but not 302 (due in 30). Service Invoices Only gives 302, the one with DocType
        /// 'S'. DocumentNumber ending in 1 matches both 301 and draft number 1. The lowercase
        /// ups_red and "3plb; 3pla" still select, matched against UPS_Red and 3PLA. Pick list 1, of
        /// order 101, gives 1-PT-WSO, and pick list 2, of the transfer request, gives 2-TR-PT.
        /// </summary>
        [Theory]
        [InlineData("Document Type=Invoice|Document Status=Open", "1-INV")]
        [InlineData("Document Type=Invoice|Document Status=Closed", "2-INV")]
        [InlineData("Document Type=Invoice|Document Status=Draft", "1-Draft-INV")]
        [InlineData("Document Type=Invoice (Service Invoices Only)", "2-INV")]
        [InlineData("Document Type=Advance Ship Notice", "")]
        [InlineData("Document Type=Advance Ship Notice-Alternate|Document Status=Open", "1-ASN-ALT")]
        [InlineData("Document Type=Invoice|DocumentDate.StartDate={-5}|DocumentDate.EndDate={-2}", "1-INV")]
        [InlineData("Document Type=Invoice|ShipDate.StartDate={0}|ShipDate.EndDate={10}", "1-Draft-INV 1-INV")]
        [InlineData("Document Type=Invoice|Ship Date Selection=Today", "1-INV")]
        [InlineData("Document Type=Sales Order|Ship Date Selection=Range|ShipDate.StartDate={1}", "1-WSO")]
        [InlineData("Document Type=Invoice|MatchName.Criteria=Starts With|MatchName.Value=C2", "2-INV")]
        [InlineData("Document Type=Invoice|MatchName.Criteria=Range|MatchName.RangeFrom=C2|MatchName.RangeTo=C3", "2-INV", "HANADB")]
        [InlineData("Document Type=Invoice|DocumentNumber.Criteria=Range|DocumentNumber.RangeFrom=302", "2-INV")]
        [InlineData("Document Type=Invoice|DocumentNumber.Criteria=Ends With|DocumentNumber.Value=1", "1-Draft-INV 1-INV", "HANADB")]
        [InlineData("Document Type=Invoice|ShipAddr.Criteria=Contains|ShipAddr.Value=main", "1-INV")]
        [InlineData("Document Type=Invoice|ShipType=ups_red", "1-INV")]
        [InlineData("Document Type=Invoice|SOFilterRange.TxnSearchPeriodNumber=2|SOFilterRange.TxnSearchPeriodInterval=Day(s)", "1-INV")]
        [InlineData("Document Type=Invoice|UDF1.Criteria=Starts With|UDF1.Value=HOL", "1-INV")]
        [InlineData("Document Type=Sales Order|3PL=3plb; 3pla", "1-WSO")]
        [InlineData("Document Type=PICKTICKET|3PL=3PLB", "")]
        [InlineData("Document Type=Pick Ticket|Document Status=PickTicket-Released|3PL=3PLA", "1-PT-WSO")]
        [InlineData("Document Type=Warehouse Stock Transfer Shipment Advice|Document Status=Open", "1-TR")]
        [InlineData("Document Type=Warehouse Stock Transfer Shipment Advice-Pick List|Document Status=PickTicket-Released", "2-TR-PT")]
        public void TransactionListKeepsTheDocumentsItsFiltersSelect(string parameters, string keys, string sqlType = "MSSQL2016")
        {
            // Replaces the placeholders {-5}, {-2}, {0}, {1} and {10} with real dates. For example
            // "{-5}" becomes Day(-5), invoice 301's document date. An offset missing from this
            // array would be left as literal text.
            foreach (int days in new[] { -5, -2, 0, 1, 10 })
                parameters = parameters.Replace("{" + days + "}", Day(days));

            // Exact equality, so a filter that lets extra documents through fails as surely as one
            // that drops them.
            Assert.Equal(keys, Keys(List((p, r) => p.GetTransactionList(r), parameters, sqlType)));
        }

        [Fact]
        public void ShipDateRangeWithoutDatesIsRefused()
        {
            // Assert.Throws needs the exact type Exception, not a subclass. The using in List
            // still disposes the company as the exception passes through.
            var error = Assert.Throws<Exception>(() => List((p, r) => p.GetTransactionList(r), "Document Type=Invoice|Ship Date Selection=Range"));

            Assert.Equal("Please populate the \"Delivery/Due Date Range\".", error.Message);
        }

        /// <summary>
        /// With no Item Type, only the 'I' items A1 and B1 are listed and Labor L1 is left out;
        /// Item Type=All adds it. For the code range B..C, "B1" falls between "B" and "C", while
        /// "A1" sorts before "B".
        /// </summary>
        [Theory]
        [InlineData("", "I|A1|Widget|0001;I|B1|Paint|")]
        [InlineData("Item Type=All", "I|A1|Widget|0001;I|B1|Paint|;L|L1|Labor|", "HANADB")]
        [InlineData("Item Type=Labor", "L|L1|Labor|")]
        [InlineData("Item Type=All|ItemGrpTypeNam=Paints", "I|B1|Paint|")]
        [InlineData("MatchName.Criteria=Range|MatchName.RangeFrom=B|MatchName.RangeTo=C", "I|B1|Paint|")]
        public void ItemListGivesTheItemsOfTheRequestedTypeGroupAndCodes(string parameters, string rows, string sqlType = "MSSQL2016")
        {
            var response = List((p, r) => p.GetItemList(r), parameters, sqlType);

            // Row fields are item type, code, name and bar code.
            Assert.Equal(rows, Rows(response, "ITEM"));
            Assert.Equal("Item Successful", response.Element("ResponseStatus").Element("Status").Attribute("StatusMessage").Value);
        }

        /// <summary>
        /// With no Partner Type only customers C1 and C2 are listed, not V1. The consolidated
        /// filter on C1 gives C2, the one partner whose FatherCard is C1, and not C1 itself.
        /// </summary>
        [Theory]
        [InlineData("", "C1|Cust One;C2|Cust Two", "HANADB")]
        [InlineData("Partner Type=vendor", "V1|Vendor One")]
        [InlineData("Partner Type=Suppliers|MatchName.Criteria=Ends With|MatchName.Value=2", "C2|Cust Two")]
        [InlineData("ConsolidatedBPSync.Criteria=Starts With|ConsolidatedBPSync.Value=C1", "C2|Cust Two")]
        public void PartnerListGivesThePartnersOfTheRequestedTypeAndCodes(string parameters, string rows, string sqlType = "MSSQL2016")
        {
            Assert.Equal(rows, Rows(List((p, r) => p.GetPartnerList(r), parameters, sqlType), "Partner"));
        }

        /// <summary>
        /// Only ship-to rows (AdresType 'S') are listed, so C1's Bill address is missing. Fields
        /// are the card code twice, the address name, street, block, an empty field, city, state,
        /// zip and country.
        /// </summary>
        [Theory]
        [InlineData("", "C1|C1|Ship1|Main St|Dock 2||Town|CA|90000|US;C2|C2|Store|Elm St|||City|OR|97000|US")]
        [InlineData("Partner Type=Vendor", "V1|V1|Plant|Mill Rd|||Mill|WA|98000|US", "HANADB")]
        [InlineData("MatchName.Criteria=Contains|MatchName.Value=1|ExMatchName.Criteria=Starts With|ExMatchName.Value=Ship", "C1|C1|Ship1|Main St|Dock 2||Town|CA|90000|US")]
        public void AddressListGivesTheShipToAddressesOfTheRequestedPartners(string parameters, string rows, string sqlType = "MSSQL2016")
        {
            Assert.Equal(rows, Rows(List((p, r) => p.GetAddressList(r), parameters, sqlType), "Partner"));
        }
    }
}
