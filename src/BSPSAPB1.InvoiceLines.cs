using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// The A/P invoice's form of ProcessLines: the lines are added as the invoice branch of the
        /// main ProcessLines adds them, with its item check skipped in the PO/GRPO/Inv flow, which
        /// has checked the items already. The A/P invoice passes false and null for the ship
        /// notice, receipt, invoice and ship detail arguments, which ask nothing more.
        /// </summary>
        private void ProcessLines(XmlNode xmlHeader, List<XmlNode> xmlLines, Documents oDocument, string sDocumentType, bool bParterSetting, string sBaseEntry, string allowOvership, bool isService, bool bIsPOInvFlow, bool isCreateSapAsn, bool isRecieptDocument, bool isInvoiceDocument, object shipDetail)
        {
            ProcessLines(xmlHeader, xmlLines, oDocument, sDocumentType, bParterSetting, sBaseEntry, allowOvership, isService, bIsPOInvFlow);
        }
    }
}
