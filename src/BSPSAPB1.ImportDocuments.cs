/*
 * Builds the import response for one transaction type. Posted documents and drafts are read in two
 * passes: headers, partner settings, lines, base documents, prices, addresses, expenses, UDFs,
 * packages, lots, tax and pick-list data. Each pass adds its rows to shared header, line, package,
 * lot and BOM elements. After both passes the rows are consolidated and written, either as
 * Header/Lines or as the Shipment/Order tree of a ship notice, with one status per document. The
 * helpers join query rows by key fields and compare a row's DocEntry with its draft suffix
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Writes one Transaction per document of one kind: the posted documents of lstTxnIds and the
        /// drafts of lstDraftTxnIds (DocEntry values), or the documents of the pick list sPickId (whose
        /// status is sStatus). Each family is read from its own tables with the settings of its partners;
        /// then the documents are consolidated as those settings ask and written, ship notices as
        /// Shipment/Order/Pack/Item and every other kind as Header/Lines, each with an Import status.
        /// </summary>
        private void WriteImportTxnsResponseData(XmlTextWriter xmlWriter, List<string> lstTxnIds, List<string> lstDraftTxnIds, ImportTxnInfo importTxnInfo, string sPickId = null, string sStatus = null)
        {
            string method = "WriteImportTxnsResponseData()";
            LogMethodStarted(_sCLASS_NAME, method);

            // Both ship-notice types keep packages, lots and the BOM in separate collections for
            // WriteImportAsnXml. All other kinds nest their packages and lots into the header and
            // line rows.
            bool bAsn = importTxnInfo.TransactionType == TRANSACTION_ADVANCE_SHIP_NOTICE || importTxnInfo.TransactionType == TRANSACTION_ADVANCE_SHIP_NOTICE_ALTERNATE;
            XElement xHeader = new XElement(XML_HEADER);
            XElement xLines = new XElement(XML_LINES);
            XElement xPackageHeader = new XElement(XML_PACK);
            XElement xPackageDetail = new XElement(XML_PACK);
            XElement xItemLot = new XElement(XML_LOT);
            XElement xBom = null;
            List<TxnHeader> lstHeaders = new List<TxnHeader>();

            // Posted documents are read first and drafts second, so lstHeaders and xHeader list
            // posted documents before drafts.
            foreach (bool bDraft in new[] { false, true })
            {
                // The draft pass works on a new info built from the caller's with the draft flag.
                // A ref replacement made by GetImportTxnsSettings only changes this local
                // variable.
                ImportTxnInfo txnInfo = bDraft ? new ImportTxnInfo(importTxnInfo, true) : importTxnInfo;
                // The ids are copied, so the removals in the pass do not reach the caller's list.
                List<string> lstIds = new List<string>(bDraft ? lstDraftTxnIds : lstTxnIds);
                XElement xDocHeader = null;
                QueryDocHeader(lstIds, txnInfo, ref xDocHeader, sStatus);
                // No header rows for this pass means none of its ids was found; the other pass
                // still runs.
                if (xDocHeader == null)
                {
                    continue;
                }
                List<TxnHeader> lstDocHeaders = GetImportTxnsSettings(xDocHeader, ref txnInfo);
                // DeleteErrorTxn drops the documents that failed their settings from the headers
                // and the ids; if none is left, the pass writes nothing.
                DeleteErrorTxn(lstDocHeaders, ref xDocHeader, lstIds);
                if (!lstDocHeaders.Any())
                {
                    continue;
                }
                // From here on only the documents found.
                lstIds = lstDocHeaders.Select(hdr => hdr.DocEntry).ToList();

                XElement xDocLines = null;
                QueryDocNestedLines(lstIds, txnInfo, ref xDocLines, lstDocHeaders, sPickId, bDraft);
                QueryBaseDocs(ref xDocLines);
                UpdatePriceByPriceListName(ref xDocLines, lstDocHeaders);
                // The partners' addresses are read once per distinct card code; headers without a
                // CardCode are left out of that list.
                QueryDocAddress(xDocHeader, lstIds, lstDocHeaders.Select(hdr => hdr.CustomerNo).Where(sCardCode => sCardCode != string.Empty).Distinct().ToList(), txnInfo, xDocLines);
                QueryAdditionalExpenses(lstIds, txnInfo, ref xDocHeader, ref xDocLines);
                AddTargetingTableUDF(ref xDocHeader, SAP_TABLE_BUSINESSPARTNER, BSP_FIELD_CARD_CODE);

                XElement xHeaderUDF = null, xLineUDF = null, xPackageUDF = null;
                // UDF values fill only the fields a row lacks. Header rows are matched by
                // DocEntry, and line rows by DocEntry and ItemCode.
                QueryUDF(lstIds, txnInfo, ref xHeaderUDF, ref xLineUDF, ref xPackageUDF);
                AddMissingElements(xDocHeader, xHeaderUDF, BSP_FIELD_DOC_ENTRY);
                AddMissingElements(xDocLines, xLineUDF, BSP_FIELD_DOC_ENTRY, BSP_FIELD_ITEM_CODE);

                // Packages are read for every ship notice, and for other kinds only where the
                // partner settings include packages.
                if (bAsn || txnInfo.bIncludeInvPackage)
                {
                    XElement xDocPackage = null, xDocPackageDetail = null;
                    QueryDocPackages(lstIds, txnInfo, lstDocHeaders, ref xDocPackage, ref xDocPackageDetail);
                    AddMissingElements(xDocPackage, xPackageUDF, BSP_FIELD_DOC_ENTRY, BSP_FIELD_PACKAGE_NUM);
                    if (bAsn)
                    {
                        xPackageHeader.Add(ResultRows(xDocPackage));
                        xPackageDetail.Add(ResultRows(xDocPackageDetail));
                    }
                    else
                    {
                        // Each package goes under its document with the items packed in it.
                        foreach (XElement xDoc in xDocHeader.Elements())
                        {
                            string sDocEntry = xDoc.Element(BSP_FIELD_DOC_ENTRY).Value;
                            // Each header row gets one XML_PACK per package whose InitialEntry is
                            // its DocEntry. Inside it are, as XML_ITEM_ASN, the package detail
                            // rows of the same document and package number.
                            xDoc.Add(ResultRows(xDocPackage).Where(pkg => pkg.Element("InitialEntry").Value == sDocEntry).Select(pkg => new XElement(XML_PACK, pkg.Elements(),
                                ResultRows(xDocPackageDetail).Where(item => item.Element("InitialEntry").Value == sDocEntry && item.Element(BSP_FIELD_PACKAGE_NUM).Value == pkg.Element(BSP_FIELD_PACKAGE_NUM).Value)
                                                       .Select(item => new XElement(XML_ITEM_ASN, item.Elements())))));
                        }
                    }
                }

                // Lots and serials are logged for posted documents only.
                if (!bDraft)
                {
                    XElement xDocLot = null;
                    if (bAsn)
                    {
                        // Ship-notice lots are collected flat and joined to items later by
                        // DocEntry and ItemCode.
                        QueryDocLots(lstIds, ref xDocLot);
                        xItemLot.Add(ResultRows(xDocLot));
                    }
                    else
                    {
                        QueryDocLotsSO(lstIds, ref xDocLot, txnInfo.ObjectType.ToString());
                        // Lots of other kinds go under each line whose DocEntry and LineNum they
                        // match.
                        AddLineRows(xDocLines, xDocLot, XML_LOT, BSP_FIELD_DOC_ENTRY, BSP_FIELD_LINE_NUM);
                    }
                }

                if (txnInfo.TransactionType == TRANSACTION_INVOICE_DEBIT || txnInfo.TransactionType == TRANSACTION_INVOICE_ALTERNATE)
                {
                    GetInvoiceLineTaxInfo(ref xDocLines, ref xDocHeader);
                }
                if (txnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER || txnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET)
                {
                    AddOtherInfoFor943(lstIds, ref xDocHeader, BSP_FIELD_DOC_ENTRY);
                }
                // A pick list adds its UDFs to the lines and its bin allocations to each line
                // matched by OrderEntry and BaseLineNumber. Every document also gets the pick
                // list's header and line data.
                if (!string.IsNullOrEmpty(sPickId))
                {
                    QueryPickTicketUDF(ref xDocLines, sPickId);
                    XElement xBinAllocation = null;
                    QueryBinAllocations(sPickId, ref xBinAllocation);
                    AddLineRows(xDocLines, xBinAllocation, XML_BIN_ALLOCATION, "OrderEntry", "BaseLineNumber");
                    foreach (XElement xDoc in xDocHeader.Elements())
                    {
                        xDoc.Add(GetPickTicketHeader(sPickId), GetPickTicketLine(sPickId));
                    }
                }
                if (bAsn)
                {
                    // The BOM is needed only for ship notices, whose items may list their
                    // components.
                    QueryBOM(lstDocHeaders, xDocLines, ref xBom);
                }

                // The pass's rows move into the shared elements, which every later step reads as
                // one batch.
                xHeader.Add(xDocHeader.Elements());
                xLines.Add(xDocLines.Elements());
                lstHeaders.AddRange(lstDocHeaders);
            }

            // When neither pass found a document, no Transaction and no status is written.
            if (lstHeaders.Any())
            {
                // Posted documents and drafts in one batch consolidate together only where the partner includes drafts.
                bool bMixConsolidation = lstHeaders.Select(hdr => hdr.InitialEntry.Contains(SUFFIX_DRAFT)).Distinct().Count() > 1;
                List<TxnHeader> lstConsolidatedHeaders = ConsolidateDocHeader(lstHeaders, bMixConsolidation);
                // The suffix is chosen from the caller's transaction type and pick id and is
                // shared by every key written below.
                string sKeySuffix = ImportKeySuffix(importTxnInfo.TransactionType, sPickId);
                if (bAsn)
                {
                    WriteImportAsnXml(xmlWriter, importTxnInfo.TransactionType, sKeySuffix, xHeader, xLines, xPackageHeader, xPackageDetail, xItemLot, xBom, lstHeaders, lstConsolidatedHeaders);
                }
                else
                {
                    // Other kinds merge consolidated documents into the header and line elements
                    // before writing. Ship notices merge their Shipment objects inside
                    // WriteImportAsnXml instead.
                    ConsolidateTxn(lstConsolidatedHeaders, ref xHeader, ref xLines);
                    WriteImportDocXml(xmlWriter, importTxnInfo.TransactionType, sKeySuffix, sPickId, xHeader, xLines);
                }
                WriteCosolidatedTxnsXml(xmlWriter, lstConsolidatedHeaders, sKeySuffix);

                // One Info status per document read, not per consolidated Transaction. With a pick
                // list, every document's key is the pick id plus the suffix.
                foreach (TxnHeader header in lstHeaders)
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Import,
                        importTxnInfo.TransactionType, (sPickId ?? header.InitialEntry) + sKeySuffix, header.DocNum));
                }
            }

            LogMethodEnded(_sCLASS_NAME, method);
        }

        /// <summary>
        /// The ending GetTransactionList gives the keys of this kind (WriteTransaction): a document's key
        /// is its DocEntry (with -Draft for a draft) and this ending, a pick list's its AbsEntry and this ending.
        /// </summary>
        private string ImportKeySuffix(string sTransactionType, string sPickId)
        {
            // The suffix tells the kinds apart that share a DocEntry. A warehouse shipping order
            // read through a pick list gets SUFFIX_PT before SUFFIX_WSO, while a transfer pick
            // ticket gets SUFFIX_ITR before SUFFIX_PT. An unknown type gives an empty suffix, so
            // the key is the bare DocEntry or pick id.
            switch (sTransactionType)
            {
                case TRANSACTION_INVOICE_DEBIT: return SUFFIX_INV;
                case TRANSACTION_INVOICE_ALTERNATE: return SUFFIX_INV_ALT;
                case TRANSACTION_CREDIT_MEMO: return SUFFIX_CM;
                case TRANSACTION_ADVANCE_SHIP_NOTICE: return SUFFIX_ASN;
                case TRANSACTION_ADVANCE_SHIP_NOTICE_ALTERNATE: return SUFFIX_ASN_ALT;
                case TRANSACTION_PURCHASE_ORDER_ACKNOWLEDGEMENT: return SUFFIX_POA;
                case TRANSACTION_WAREHOUSE_SHIPPING_ORDER: return sPickId == null ? SUFFIX_WSO : SUFFIX_PT + SUFFIX_WSO;
                case TRANSACTION_INVENTORY_TRANSFER: return SUFFIX_ITR;
                case TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET: return SUFFIX_ITR + SUFFIX_PT;
                case TRANSACTION_PURCHASE_ORDER: return SUFFIX_PO;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Header/Lines documents: each header with the lines that carry its DocEntry.
        /// </summary>
        private void WriteImportDocXml(XmlTextWriter xmlWriter, string sTransactionType, string sKeySuffix, string sPickId, XElement xHeader, XElement xLines)
        {
            // Every header row becomes one Transaction, in the order the rows were added.
            foreach (XElement xDoc in xHeader.Elements())
            {
                string sDocEntry = xDoc.Element(BSP_FIELD_DOC_ENTRY).Value;
                xmlWriter.WriteStartElement(XML_TRANSACTION);
                xmlWriter.WriteAttributeString(XML_TRANSACTION_TYPE, sTransactionType);
                // With a pick list, every Transaction of the batch carries the pick id plus the
                // suffix as its key; otherwise the key is the document's DocEntry plus the suffix.
                xmlWriter.WriteAttributeString(XML_TRANSACTION_KEY, (sPickId ?? sDocEntry) + sKeySuffix);
                xmlWriter.WriteAttributeString(XML_TRANSACTION_ID, xDoc.Element(BSP_FIELD_DOC_NUM).Value);
                new XElement(XML_HEADER, xDoc.Elements()).WriteTo(xmlWriter);
                // Lines are matched to the header by the exact text of DocEntry, and every row is
                // renamed to XML_LINE whatever its query row name was.
                new XElement(XML_LINES, xLines.Elements().Where(line => line.Element(BSP_FIELD_DOC_ENTRY).Value == sDocEntry)
                                                         .Select(line => new XElement(XML_LINE, line.Elements()))).WriteTo(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Ship notices: one Shipment per delivery with its Order, whose items are built from the lines, the
        /// packages and the lots and nested by the delivery's ASN type (SOPI/SOTPI packs hold items, SOIP/SOITP
        /// items hold packs, SOI items only); consolidated deliveries share their Shipment.
        /// </summary>
        private void WriteImportAsnXml(XmlTextWriter xmlWriter, string sTransactionType, string sKeySuffix, XElement xHeader, XElement xLines, XElement xPackageHeader, XElement xPackageDetail,
            XElement xItemLot, XElement xBom, List<TxnHeader> lstHeaders, List<TxnHeader> lstConsolidatedHeaders)
        {
            List<Shipment> lstShipments = new List<Shipment>();
            // Each header row first becomes its own Shipment holding one order; ConsolidateAsn
            // below then merges them as the consolidated headers say.
            foreach (XElement xOrder in xHeader.Elements())
            {
                string sDocEntry = xOrder.Element(BSP_FIELD_DOC_ENTRY).Value;
                // The header's settings, AsnType and IncludeComponents, are found by the
                // InitialEntry that equals this row's DocEntry.
                TxnHeader txnHeader = lstHeaders.First(hdr => hdr.InitialEntry == sDocEntry);
                ASNOrder asnOrder = new ASNOrder(xOrder);
                List<ItemDetail> lstItems = GetItemDetailList(xLines.Elements().Where(line => line.Element(BSP_FIELD_DOC_ENTRY).Value == sDocEntry).ToList(),
                    xPackageDetail.Elements().Where(item => item.Element("InitialEntry").Value == sDocEntry).ToList(), xBom, txnHeader);
                foreach (ItemDetail itemDetail in lstItems)
                {
                    // Lots go to each item whose document and ItemCode match.
                    BuildImportAsnItemLot(itemDetail, xItemLot.Elements().Where(lot => lot.Element(BSP_FIELD_DOC_ENTRY).Value == sDocEntry
                                                                                  && lot.Element(BSP_FIELD_ITEM_CODE).Value == itemDetail.ItemCode).ToList());
                }
                List<Package> lstPackages = xPackageHeader.Elements().Where(pkg => pkg.Element("InitialEntry").Value == sDocEntry).Select(pkg => new Package(pkg)).ToList();
                // The ASN type sets the nesting: SOPI/SOTPI put items inside packages, SOIP/SOITP
                // put packages inside items, and any other type lists items with no packages.
                if (txnHeader.AsnType == TRANSACTION_ADVANCE_SHIP_NOTICE_SOPI || txnHeader.AsnType == TRANSACTION_ADVANCE_SHIP_NOTICE_SOTPI)
                {
                    BuildLoopNode("lstItemDetails", "lstPackages", asnOrder, lstPackages, lstItems);
                }
                else if (txnHeader.AsnType == TRANSACTION_ADVANCE_SHIP_NOTICE_SOIP || txnHeader.AsnType == TRANSACTION_ADVANCE_SHIP_NOTICE_SOITP)
                {
                    BuildLoopNode("lstPackages", "lstItemDetails", asnOrder, lstItems, lstPackages);
                    FormatStandardpackages(asnOrder, txnHeader.IncludeComponents);
                }
                else
                {
                    BuildLoopNode<ItemDetail, Package>(null, "lstItemDetails", asnOrder, lstItems);
                }
                Shipment shipment = new Shipment(xOrder);
                shipment.lstAsnOrder.Add(asnOrder);
                lstShipments.Add(shipment);
            }
            ConsolidateAsn(lstConsolidatedHeaders, lstShipments);

            foreach (Shipment shipment in lstShipments)
            {
                xmlWriter.WriteStartElement(XML_TRANSACTION);
                xmlWriter.WriteAttributeString(XML_TRANSACTION_TYPE, sTransactionType);
                // The key comes from the Shipment's DocEntry and the Id from its first order's
                // DocNum, so consolidated deliveries are written once.
                xmlWriter.WriteAttributeString(XML_TRANSACTION_KEY, shipment.DocEntry + sKeySuffix);
                xmlWriter.WriteAttributeString(XML_TRANSACTION_ID, shipment.lstAsnOrder[0].DocNum);
                xmlWriter.WriteStartElement(XML_SHIPMENT);
                CreateXmlFromObject(shipment, xmlWriter);
                foreach (ASNOrder asnOrder in shipment.lstAsnOrder)
                {
                    xmlWriter.WriteStartElement(XML_ORDER);
                    CreateXmlFromObject(asnOrder, xmlWriter);
                    // Null addresses are skipped; the order's custom UDF elements are written
                    // after the addresses.
                    asnOrder.lstAddresses.Where(address => address != null).Concat(asnOrder.lstCustomUDFs).ToList().ForEach(x => x.WriteTo(xmlWriter));
                    // Package and item lists may be null, depending on the nesting chosen above,
                    // and are then written as empty.
                    foreach (Package package in asnOrder.lstPackages ?? new List<Package>())
                    {
                        xmlWriter.WriteStartElement(XML_PACK);
                        CreateXmlFromObject(package, xmlWriter);
                        package.lstItemDetails.ForEach(itemDetail => WriteImportAsnItemXml(xmlWriter, itemDetail));
                        xmlWriter.WriteEndElement();
                    }
                    (asnOrder.lstItemDetails ?? new List<ItemDetail>()).ForEach(itemDetail => WriteImportAsnItemXml(xmlWriter, itemDetail));
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
        }

        private void WriteImportAsnItemXml(XmlTextWriter xmlWriter, ItemDetail itemDetail)
        {
            xmlWriter.WriteStartElement(XML_ITEM_ASN);
            CreateXmlFromObject(itemDetail, xmlWriter);
            // An item holds its packages only in the SOIP/SOITP nesting; its lots follow its
            // packages.
            foreach (Package package in itemDetail.lstPackages ?? new List<Package>())
            {
                xmlWriter.WriteStartElement(XML_PACK);
                CreateXmlFromObject(package, xmlWriter);
                xmlWriter.WriteEndElement();
            }
            foreach (Lot lot in itemDetail.lstLots)
            {
                xmlWriter.WriteStartElement(XML_LOT);
                CreateXmlFromLot(lot, xmlWriter);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>The rows of a query result; none for a query that found no rows.</summary>
        private static List<XElement> ResultRows(XElement xResult)
        {
            // Null stands for a query that found no rows. The copy into a list lets callers add to
            // the rows while they iterate.
            return xResult?.Elements().ToList() ?? new List<XElement>();
        }

        /// <summary>
        /// Adds to each row of xRows the fields it lacks from the row of xSource with the same key fields
        /// (a DocEntry key matches without the draft suffix).
        /// </summary>
        private void AddMissingElements(XElement xRows, XElement xSource, params string[] keyFields)
        {
            foreach (XElement row in ResultRows(xRows))
            {
                // The source rows are scanned again for each row, and the first row whose key
                // fields all match is taken. DocEntry is compared with the row's suffix removed,
                // so "12-Draft" matches source "12".
                XElement source = ResultRows(xSource).FirstOrDefault(src => keyFields.All(key => src.Element(key).Value == (key == BSP_FIELD_DOC_ENTRY ? RemoveSuffix(row.Element(key).Value) : row.Element(key).Value)));
                if (source != null)
                {
                    // Fields that the row already has keep their values; only absent names are
                    // copied.
                    row.Add(source.Elements().Where(field => row.Element(field.Name) == null));
                }
            }
        }

        /// <summary>
        /// Adds to each line, as elements named sName, the rows of xRows whose sDocEntryField and sLineField
        /// are the line's DocEntry (without the draft suffix) and LineNum.
        /// </summary>
        private void AddLineRows(XElement xLines, XElement xRows, string sName, string sDocEntryField, string sLineField)
        {
            foreach (XElement line in xLines.Elements())
            {
                // Every matching row is added as its own sName element, and a line with no match
                // is left unchanged.
                line.Add(ResultRows(xRows).Where(row => row.Element(sDocEntryField).Value == RemoveSuffix(line.Element(BSP_FIELD_DOC_ENTRY).Value) && row.Element(sLineField).Value == line.Element(BSP_FIELD_LINE_NUM).Value)
                                    .Select(row => new XElement(sName, row.Elements())));
            }
        }

        /// <summary>
        /// Adds to xAddressInfo one sAddressType element per document row of xAddress (a document's *12
        /// address row): its DocEntry and the fields of that address, the ship-to fields ending in S or
        /// the bill-to fields ending in B, named without that letter.
        /// </summary>
        private void CreateAddressXml(XElement xAddressInfo, XElement xAddress, string sAddressType)
        {
            // Any type other than ship-to is read as bill-to.
            string sEnding = sAddressType == XML_SHIP_TO_ADDRESS ? "S" : "B";
            foreach (XElement row in ResultRows(xAddress))
            {
                // A ship-to row with StreetS and CityS gives Street and City. Single-letter names
                // are skipped, so a field named just "S" or "B" is not cut to an empty name.
                xAddressInfo.Add(new XElement(sAddressType, row.Element(BSP_FIELD_DOC_ENTRY),
                    row.Elements().Where(field => field.Name.LocalName.Length > 1 && field.Name.LocalName.EndsWith(sEnding))
                                  .Select(field => new XElement(field.Name.LocalName.Substring(0, field.Name.LocalName.Length - 1), field.Value))));
            }
        }

        /// <summary>
        /// Adds the sAddressType address to the document's header: the document's own address from
        /// xAddressInfo, then the fields it lacks from the partner's address of that code and type (CRD1
        /// rows in xAddress).
        /// </summary>
        private void AppendAddressXNode(XElement xAddressInfo, XElement xAddress, XElement xHeaderElement, string sDocEntry, string sCardCode, string sAddressCode, string sAddressType)
        {
            string sAddressKind = sAddressType == XML_SHIP_TO_ADDRESS ? "S" : "B";
            XElement xNode = new XElement(sAddressType);
            // The document's own address comes first, so its fields win over the partner's.
            XElement xDocAddress = xAddressInfo.Elements(sAddressType).FirstOrDefault(address => address.Element(BSP_FIELD_DOC_ENTRY).Value == sDocEntry);
            if (xDocAddress != null)
            {
                xNode.Add(xDocAddress.Elements().Where(field => field.Name != BSP_FIELD_DOC_ENTRY));
            }
            // The partner address row must match the card code, the address code and the kind
            // letter (S or B) in AdresType.
            XElement xPartnerAddress = ResultRows(xAddress).FirstOrDefault(address => address.Element(BSP_FIELD_CARD_CODE).Value == sCardCode
                && address.Element("Address").Value == sAddressCode && address.Element("AdresType").Value == sAddressKind);
            if (xPartnerAddress != null)
            {
                xNode.Add(xPartnerAddress.Elements().Where(field => field.Name != BSP_FIELD_CARD_CODE && xNode.Element(field.Name) == null));
            }
            // The address element is added even when neither source has it, and is then empty.
            xHeaderElement.Add(xNode);
        }
    }
}
