/*
 * Copies additional-expense rows from a base document's expense table onto the lines of an SAP
 * Business One Documents object, and looks up a branch ID by name. Both expense methods run one
 * SQL query per base document, get its rows back as XML elements, and match each row to a document
 * line by comparing its BaseDocEntry and BaseDocLine text with the line's BaseEntry and BaseLine.
 * The query's column aliases are passed to SetValue as property names, so changing an alias
 * changes which expense property is written. Lines need base references set before the call, or no
 * row matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Int.Platform.BSPSAPB1;


namespace Obdalia.Int.Platform.BSPSAPB1
{
    /// <summary>
    /// Business Support Plugin for SAP Business One
    /// </summary>
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Constant

        #endregion

        #region Variables
        #endregion

        #region Public Method



        #endregion

        #region Private Method

        #region SAPbobsCOM
        /// <summary>
        /// Fills line expenses only on lines that have at most one expense entry. Each matching
        /// query row is written onto the current expense entry and then added.
        /// </summary>
        private void ProcessExpensesLineInvoice(SAPbobsCOM.Documents oDocument, string sDocEntry, string sDocType = "Invoice")
        {
            string sFUNCTION_NAME = "ProcessExpensesLineInvoice()";
            LogMethodStarted(_sCLASS_NAME, sFUNCTION_NAME);
            
            XElement xQueryResultExpenses = null;
            // The RDR2 table is used only when sDocType equals DOCUMENTTYPE_AR_INVOICE. Every
            // other value, including the default "Invoice", reads POR2.
            string dtlPrefix = sDocType == DOCUMENTTYPE_AR_INVOICE ? "RDR2" : "POR2";
            // Single quotes are doubled because the value is placed inside a quoted SQL literal. A
            // null entry becomes an empty string, which matches no DocEntry.
            string sSafeDocEntry = (sDocEntry ?? "").Replace("'", "''");
            // The CASE picks the foreign-currency total when it is nonzero and the local total
            // otherwise. For example, TotalFrgn 0 with LineTotal 150 gives 150, and TotalFrgn 40
            // gives 40. Closed rows are left out.
            xQueryResultExpenses = ExcuteGetXElement($"SELECT [DocEntry] as [BaseDocEntry], [LineNum] as [BaseDocLine],[ExpnsCode] AS [ExpenseCode]\r\n" +
                                                 $" ,[TaxCode],[Status],CASE [TotalFrgn] WHEN 0 THEN [LineTotal] ELSE [TotalFrgn] END AS [LineTotal] ,[GroupNum] as [BaseGroup],[TaxCode] as [TaxCode]\r\n" +
                                                 $"FROM [{dtlPrefix}] WHERE [DocEntry] = '{sSafeDocEntry}' AND [Status] != 'C'", dtlPrefix, sFUNCTION_NAME);

            int sNoOfLine = (int)oDocument.Lines.Count;

            if (xQueryResultExpenses != null && xQueryResultExpenses.Elements().Count() > 0)
            {
                for (var i = 0; i < oDocument.Lines.Count; i++)
                {
                    oDocument.Lines.SetCurrentLine(i);

                     
                    string xItemCode = oDocument.Lines.ItemCode;
                    

                    string baseLine = oDocument.Lines.BaseLine.ToString();
                    string baseEntry = oDocument.Lines.BaseEntry.ToString();

                        var expenseCount = oDocument.Lines.Expenses.Count;

                        // Lines that already have several expense entries are skipped here;
                        // ProcessExpensesLineARInvoice handles that case by matching on expense
                        // code.
                        if (oDocument.Lines.Expenses.Count <= 1)
                        {
                            // The comparison is an exact string match. BaseLine 0 becomes "0" and
                            // must equal the LineNum text returned by the query.
                            foreach (var row in xQueryResultExpenses.Elements().Where(x =>
                                                                        x.Element("BaseDocEntry").Value == baseEntry
                                                                        && x.Element("BaseDocLine").Value == baseLine
                                                                        ).ToArray())
                            {
                                foreach (var element in row.Elements())
                                {
                                    // Each XML child element name, such as ExpenseCode or
                                    // LineTotal, is treated as a property of the expenses
                                    // interface and given the element's text.
                                    SetValue(element.Name.ToString(), element.Value, oDocument.Lines.Expenses, typeof(SAPbobsCOM.IDocument_LinesAdditionalExpenses));
                                }


                                // Ties the expense entry to document line i before Add appends it.
                                oDocument.Lines.Expenses.LineNumber = i;
                                oDocument.Lines.Expenses.Add();
                            }
                        }
                }
            }



            LogMethodEnded(_sCLASS_NAME, sFUNCTION_NAME);
        }

        /// <summary>
        /// Always reads RDR2. Expense entries that already exist on a line are updated in place
        /// when their code matches a query row. Query rows for the line whose code was not matched
        /// are added as new entries.
        /// </summary>
        private void ProcessExpensesLineARInvoice(SAPbobsCOM.Documents oDocument, string sDocEntry)
        {
            string sFUNCTION_NAME = "ProcessExpensesLineInvoice()";
            LogMethodStarted(_sCLASS_NAME, sFUNCTION_NAME);

            #region Process Expenses Line
            XElement xQueryResultExpenses = null;
            string dtlPrefix = "RDR2";
            string sSafeDocEntry = (sDocEntry ?? "").Replace("'", "''");
            xQueryResultExpenses = ExcuteGetXElement($"SELECT [DocEntry] as [BaseDocEntry], [LineNum] as [BaseDocLine],[ExpnsCode] AS [ExpenseCode]\r\n" +
                                                 $" ,[TaxCode],[Status],CASE [TotalFrgn] WHEN 0 THEN [LineTotal] ELSE [TotalFrgn] END AS [LineTotal] ,[GroupNum] as [BaseGroup],[TaxCode] as [TaxCode]\r\n" +
                                                 $"FROM [{dtlPrefix}] WHERE [DocEntry] = '{sSafeDocEntry}' AND [Status] != 'C'", dtlPrefix, sFUNCTION_NAME);

            int sNoOfLine = (int)oDocument.Lines.Count;

            if (xQueryResultExpenses != null && xQueryResultExpenses.Elements().Count() > 0)
            {
                for (var i = 0; i < oDocument.Lines.Count; i++)
                {
                    oDocument.Lines.SetCurrentLine(i);
                    
                    string xItemCode = oDocument.Lines.ItemCode;
                    
                    string baseLine = oDocument.Lines.BaseLine.ToString();
                    string baseEntry = oDocument.Lines.BaseEntry.ToString();
                    // This list is rebuilt for each document line, so a code matched on one line
                    // does not block adding it on another line.
                    List<string> excludeExpense = new List<string>();

                        // When a line has one expense entry or none, this matching step is skipped
                        // and every query row for the line is added below.
                        if (oDocument.Lines.Expenses.Count > 1)
                        {
                        for (int x = 0; x < oDocument.Lines.Expenses.Count; x++)
                        {
                            oDocument.Lines.Expenses.SetCurrentLine(x);
                            LogTrace("oDocument.Lines.Expenses.ExpenseCode:" + oDocument.Lines.Expenses.ExpenseCode.ToString());
                            // Matches on base entry, base line and expense code. FirstOrDefault
                            // takes only the first row when several rows share a code.
                            var matchLineExpense = xQueryResultExpenses.Elements().Where(m => m.Element("BaseDocEntry").Value == baseEntry
                                                                        && m.Element("BaseDocLine").Value == baseLine
                                                                        && m.Element("ExpenseCode").Value == oDocument.Lines.Expenses.ExpenseCode.ToString()).FirstOrDefault();
                            //tax line matching
                            if (matchLineExpense != null)
                            {
                                LogTrace("matchLineExpense:" + matchLineExpense.ToString());
                                excludeExpense.Add(oDocument.Lines.Expenses.ExpenseCode.ToString());
                                // int.Parse throws if GroupNum comes back as non-numeric or empty
                                // text.
                                oDocument.Lines.Expenses.BaseGroup = int.Parse(matchLineExpense.Element("BaseGroup").Value);
                                oDocument.Lines.Expenses.TaxCode = matchLineExpense.Element("TaxCode").Value;
                                oDocument.Lines.Expenses.LineNumber = i;
                            }
                            else
                            {
                                LogTrace("no match found!");
                            }
                            
                        }
                    }
                        
                        foreach (var row in xQueryResultExpenses.Elements().Where(x =>
                                                                    x.Element("BaseDocEntry").Value == baseEntry
                                                                    && x.Element("BaseDocLine").Value == baseLine
                                                                    ).ToArray())
                        {
                        // Example: existing codes 1 and 3 with query rows 1, 2 and 3. Codes 1 and
                        // 3 were updated above, so only code 2 is written and added here.
                        if (!excludeExpense.Contains(row.Element("ExpenseCode").Value))
                        {
                            foreach (var element in row.Elements())
                            {
                                SetValue(element.Name.ToString(), element.Value, oDocument.Lines.Expenses, typeof(SAPbobsCOM.IDocument_LinesAdditionalExpenses));
                            }


                            oDocument.Lines.Expenses.Add();
                        }
                    }
                }
            }
            #endregion

            

            LogMethodEnded(_sCLASS_NAME, sFUNCTION_NAME);
        }

        /// <summary>
        /// Returns the BPLId of the branch whose BPLName equals branchName, as text, or an empty
        /// string when the query fails or finds nothing.
        /// </summary>
        private string QueryBranchID(string branchName)
        {
            string sFUNCTION_NAME = "QueryBranchID()";
            LogMethodStarted(_sCLASS_NAME, sFUNCTION_NAME);
            SAPbobsCOM.Recordset oRecordSet = (SAPbobsCOM.Recordset)_oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

            string sQuery = @"select [BPLId] from [OBPL] where [BPLName] = '{0}'";

            // The branch name goes through CheckNameforSQL before it is placed inside the quoted
            // literal.
            sQuery = string.Format(sQuery, CheckNameforSQL(branchName));
            bool bResult = ExecuteRecordset(ref oRecordSet, sQuery, sFUNCTION_NAME);
            string sResult = "";

            if (bResult)
            {
                oRecordSet.MoveFirst();
                // Every row is read and each one overwrites sResult, so when several branches
                // share the name, the last row's ID is returned.
                while (!oRecordSet.EoF)
                {
                    sResult = oRecordSet.Fields.Item(0).Value.ToString();
                    oRecordSet.MoveNext();
                }

            }
            oRecordSet = null;

            LogMethodEnded(_sCLASS_NAME, sFUNCTION_NAME);

            return sResult;
        }

        #endregion


        #endregion
    }
}
