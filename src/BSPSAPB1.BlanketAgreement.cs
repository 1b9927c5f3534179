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
        /// Adds a blanket agreement for the request's Header (ProcessHeaderBlanketAgreement: BPCode
        /// from CardCode, the dates default to now, every other child by name) and one item line per
        /// Line (ProcessLineBlanketAgreement: ItemNo, PlannedQuantity, UnitPrice ... by name) through
        /// the blanket agreements service. The status carries the new agreement's number
        /// (OOAT.AbsID), which a later sales order reaches through its U_TRC_AgreementNo
        /// (FindBaseAgrmtRowNum).
        /// </summary>
        private void CreateBlanketAgreement(XmlNode xmlRequest)
        {
            const string sMETHOD = "CreateBlanketAgreement()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);
            try
            {
                XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
                List<XmlNode> xmlLinesList = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

                BlanketAgreementsService oBlanketAgreementsService = (BlanketAgreementsService)_oCompany.GetCompanyService().GetBusinessService(ServiceTypes.BlanketAgreementsService);
                BlanketAgreement oBlanketAgreement = (BlanketAgreement)oBlanketAgreementsService.GetDataInterface(BlanketAgreementsServiceDataInterfaces.basBlanketAgreement);
                ProcessHeaderBlanketAgreement(xmlHeader, oBlanketAgreement);
                ProcessLineBlanketAgreement(xmlLinesList, oBlanketAgreement);

                // The service throws when SAP refuses the agreement.
                BlanketAgreementParams oBlanketAgreementParams = oBlanketAgreementsService.AddBlanketAgreement(oBlanketAgreement);
                string sAgreementNo = oBlanketAgreementParams.AgreementNo.ToString();
                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, "Sales Blanket Agreement", sAgreementNo, sAgreementNo));
            }
            catch (Exception ex)
            {
                LogException(ex);
                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.InnerException != null ? ex.InnerException.Message : ex.Message, TransactionMode.Export));
                throw;
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD);
        }
    }
}
