using System;
using System.Collections.Generic;
using System.Data.OleDb;

using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;


namespace Obdalia.Int.Platform.BSPSAPB1
{
	#region Internal structures

    /// <summary>
    /// A ResponseStatus holds a status and a message about that status.
    /// </summary>
	internal struct ResponseStatus
    {
        /// <summary>
        /// Severity of an operation.
        /// </summary>
        public StatusSeverity Severity;

        /// <summary>
        /// Detail about the status.
        /// </summary>
        public string Message;

        /// <summary>
        /// TransactionStatusMode holds the internal number of the transaction mode that is associated to this status
        /// </summary>
        public TransactionMode TransactionStatusMode;

        /// <summary>
        /// TransactionType holds the internal transaction type associated to this status
        /// </summary>
        public string TransactionType;

        /// <summary>
        /// TransactionKey holds the transaction number associated to this status
        /// </summary>
        public string TransactionKey;

        /// <summary>
        /// TransactionID holds the transaction ID associates to this status
        /// </summary>
        public string TransactionID;

        /// <summary>
        /// This is the default constructor for this struct
        /// </summary>
        /// <param name="statusSeverity">Identifies the uniq number or status type of this message</param>
        /// <param name="sMessage">Identifies the content string or message of the status</param>
        /// <param name="transactionMode">Identifies the transaction mode associated to this status</param>
        public ResponseStatus(StatusSeverity statusSeverity, string sMessage, TransactionMode transactionMode)
        : this(statusSeverity, sMessage, transactionMode, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// This is the more complete constructor for this struct
        /// </summary>
        /// <param name="statusSeverity">Identifies the uniq number or status type of this message</param>
        /// <param name="sMessage">Identifies the content string or message of the status</param>
        /// <param name="transactionMode">Identifies the transaction mode associated to this status</param>
        /// <param name="sTransactionType">Identifies the internal transaction type</param>
        /// <param name="sTransactionKey">Identifies the uniq internal transaction number</param>
        /// <param name="sTransactionID">Identifies the transaction ID from Interface Table</param>
        public ResponseStatus(StatusSeverity statusSeverity, string sMessage, TransactionMode transactionMode, string sTransactionType, string sTransactionKey, string sTransactionID)
        {
            // A struct constructor must assign all fields, so the shorter overload chains here
            // with empty transaction details instead of leaving them unset.
            Severity = statusSeverity;
            Message = sMessage;
            TransactionStatusMode = transactionMode;
            TransactionType = sTransactionType;
            TransactionKey = sTransactionKey;
            TransactionID = sTransactionID;
        }
    }

    /// <summary>
    /// struct ErrorMessage
    /// </summary>
    internal struct ErrorMessage
    {
        public int TransactionIndex;
        public string Message;

        /// <summary>
        /// TransactionIndex is stored as given, with no check on its range.
        /// </summary>
        public ErrorMessage(int iIndex, string sMsg)
        {
            TransactionIndex = iIndex;
            Message = sMsg;
        }
    }

    /// <summary>
    /// struct WarningMessage
    /// </summary>
    internal struct WarningMessage
    {
        public int TransactionIndex;
        public string Message;

        /// <summary>
        /// Same shape as ErrorMessage, kept as its own type so warnings and errors cannot be mixed
        /// in a collection.
        /// </summary>
        public WarningMessage(int iIndex, string sMsg)
        {
            TransactionIndex = iIndex;
            Message = sMsg;
        }
    }

    /// <summary>
    /// ImportTxnInfo
    /// </summary>
    internal struct ImportTxnInfo
    {
        /// <summary>
        /// the native header table being imported from
        /// </summary>
        public string HeaderTable;

        /// <summary>
        /// the native lines table being imported from
        /// </summary>
        public string LinesTable;
        /// <summary>
        /// the native addresses table
        /// </summary>
        public string AddressTable;

        /// <summary>
        /// These four names are derived in the constructor from the lines table prefix, or fixed to
        /// the draft tables.
        /// </summary>
        public string PkgHeaderTable;
        public string PkgDetailTable;
        public string AdditionalExpensesTable;
        public string AdditionalExpensesLineTable;

        /// <summary>
        /// the object type of the transaction being imported
        /// </summary>
        public int ObjectType;

        /// <summary>
        /// the transaction type of the transaction being imported
        /// </summary>
        public string TransactionType;

        /// <summary>
        /// draft creation or official creation
        /// </summary>
        public bool Draft;

        /// <summary>
        /// this is "-Draft" for drafts or empty otherwise
        /// </summary>
        public string Suffix;

        /// <summary>
        /// flag indicating to include or not the package and IPL for the whse picking company list, valid only for delivery notes, returns anbd transfers
        /// import and update, default value always is false
        /// </summary>
        public bool bIncludeInvPackage;

        /// <summary>
        /// default constructor from basic input
        /// </summary>
        /// <param name="sHeaderTable"></param>
        /// <param name="sLinesTable"></param>
        /// <param name="iObjectType"></param>
        public ImportTxnInfo(string sHeaderTable, string sLinesTable, int iObjectType, string sTransactionType, bool bDraft = false)
        {
            // Drafts of every document type share one set of tables, so the caller's header and
            // lines tables are ignored and all related tables are fixed to the draft family.
            if (bDraft)
            {
                HeaderTable = "ODRF";
                LinesTable = "DRF1";
                // Appended to names or messages to tell a draft import apart from an official one;
                // it stays empty for official documents.
                Suffix = "-Draft";

                //Address data
                AddressTable = "DRF12";
                //Pkg data
                PkgHeaderTable = "DRF7";
                PkgDetailTable = "DRF8";

                AdditionalExpensesTable = "DRF3";
                AdditionalExpensesLineTable = "DRF2";
            }
            else
            {
                // The header table is taken as given and never used to derive the other names;
                // only the lines table name feeds the prefix.
                HeaderTable = sHeaderTable;
                LinesTable = sLinesTable;
                Suffix = String.Empty;

                //Address data
                string sPrefix = sLinesTable.Substring(0, 3);
                // Related tables are derived from the first three characters of the lines table
                // name plus a fixed number, e.g. lines table "DLN1" gives "DLN12", "DLN7", "DLN8",
                // "DLN3" and "DLN2". The lines table name must have at least three characters, or
                // Substring throws.
                AddressTable = sPrefix + "12" ;

                //Pkg data
                PkgHeaderTable = sPrefix + "7";
                PkgDetailTable = sPrefix + "8";

                AdditionalExpensesTable = sPrefix + "3";
                AdditionalExpensesLineTable = sPrefix + "2";
            }

            // These are set the same way in both branches, so they sit after the table selection.
            ObjectType = iObjectType;
            TransactionType = sTransactionType;
            Draft = bDraft;
            // A struct constructor must assign every field; package inclusion starts off and must
            // be turned on by the caller after construction.
            bIncludeInvPackage = false;
        }

        /// <summary>
        /// Rebuilds the info for the same document in draft or official form. Going from a draft
        /// back to official does not recover the native tables, because the copied header and lines
        /// names are already the draft ones.
        /// </summary>
        public ImportTxnInfo(ImportTxnInfo oldTxnInfo, bool bDraft) : this(oldTxnInfo.HeaderTable, oldTxnInfo.LinesTable, oldTxnInfo.ObjectType, oldTxnInfo.TransactionType, bDraft) //drafts
        {
        }
    }

    /// <summary>
    /// PickTicket
    /// </summary>
    internal struct PickTicket
    {
        public string sPickId;
        public string s3PL;
        public string sStatus;
        public System.Collections.Generic.List<string> lstDocs;

        /// <summary>
        /// The document list is stored by reference, so changes the caller makes to it afterwards
        /// are seen through this ticket, and it may be null.
        /// </summary>
        public PickTicket(string sPickId, string s3PL, string sStatus, System.Collections.Generic.List<string> lstDocs)
        {
            this.sPickId = sPickId;
            this.s3PL = s3PL;
            this.sStatus = sStatus;
            this.lstDocs = lstDocs;
        }

    }

	#endregion
}
