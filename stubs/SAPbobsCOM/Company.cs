// Stand-in for SAP Business One's DI API (SAPbobsCOM): Company, CompanyService, AdminInfo,
// ItemPriceParams and ItemPriceReturnParams.
// Company connects for real to a SQLite company database on this machine. Server names a folder
// (or a .db file directly); the company database is <Server>/<CompanyDB>.db, matched without regard
// to case. If only <Server>/<CompanyDB>.sql exists (a company backup as SQL text), Connect restores
// it: it creates <CompanyDB>.db from schema.sql (beside this assembly) and then runs the backup.
// Every Recordset and business object of a Company uses the Company's one SqliteConnection.
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SAPbobsCOM
{
    public class Company
    {
        private const int ErrorNotConnected = -1;
        private const int ErrorDatabaseNotFound = -2;
        private const int ErrorRestoreFailed = -3;
        private const int ErrorOpenFailed = -4;
        private const int ErrorNoClient = -5;
        private const int ErrorLicenseRefused = -6;

        // Object type codes that the plug-in casts from ints and does not name.
        private const int CreditNotes = 14;
        private const int PurchaseOrders = 22;
        private const int InventoryTransferRequest = 1250000001;

        private SqliteConnection connection;
        private int lastErrorCode;
        private string lastErrorMessage = string.Empty;

        public Company()
        {
            Server = string.Empty;
            CompanyDB = string.Empty;
            DbUserName = string.Empty;
            DbPassword = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            LicenseServer = string.Empty;
            CompanyName = string.Empty;
        }

        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public bool UseTrusted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string LicenseServer { get; set; }

        // OADM.CompnyName, read when the company connects.
        public string CompanyName { get; private set; }

        public int Version
        {
            get { return 1000190; }
        }

        public bool Connected
        {
            get { return connection != null; }
        }

        public int Connect()
        {
            if (connection != null)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(Server))
            {
                return Fail(ErrorDatabaseNotFound, "No server is set: Server must name a folder or a .db file on this machine.");
            }

            // There is no licence server here: one that the settings name always refuses the login.
            if (!string.IsNullOrEmpty(LicenseServer))
            {
                return Fail(ErrorLicenseRefused, "License server '" + LicenseServer + "' refused the login.");
            }

            string databaseFile;
            if (File.Exists(Server) && Server.EndsWith(".db", StringComparison.OrdinalIgnoreCase))
            {
                databaseFile = Server;
            }
            else if (Directory.Exists(Server))
            {
                databaseFile = FindFile(Server, CompanyDB + ".db");
                if (databaseFile == null)
                {
                    string backupFile = FindFile(Server, CompanyDB + ".sql");
                    if (backupFile == null)
                    {
                        return Fail(ErrorDatabaseNotFound, "Company database '" + CompanyDB + "' not found in '" + Server + "' (no " + CompanyDB + ".db and no " + CompanyDB + ".sql).");
                    }
                    databaseFile = Path.ChangeExtension(backupFile, ".db");
                    string restoreError = Restore(databaseFile, backupFile);
                    if (restoreError != null)
                    {
                        return Fail(ErrorRestoreFailed, "Company database '" + CompanyDB + "' could not be restored from '" + backupFile + "': " + restoreError);
                    }
                }
            }
            else
            {
                return Fail(ErrorDatabaseNotFound, "Server '" + Server + "' is neither a folder nor a .db file on this machine.");
            }

            try
            {
                SqliteConnection opened = new SqliteConnection(ConnectionString(databaseFile, SqliteOpenMode.ReadWrite));
                opened.Open();
                connection = opened;
            }
            catch (SqliteException ex)
            {
                return Fail(ErrorOpenFailed, "Company database '" + databaseFile + "' could not be opened: " + ex.Message);
            }

            CompanyName = ReadCompanyName();
            lastErrorCode = 0;
            lastErrorMessage = string.Empty;
            return 0;
        }

        public void Disconnect()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public object GetBusinessObject(BoObjectTypes objectType)
        {
            switch ((int)objectType)
            {
                case (int)BoObjectTypes.BoRecordset:
                    return new Recordset(this);
                case (int)BoObjectTypes.oInvoices:
                case CreditNotes:
                case (int)BoObjectTypes.oDeliveryNotes:
                case (int)BoObjectTypes.oOrders:
                case (int)BoObjectTypes.oPurchaseInvoices:
                case (int)BoObjectTypes.oPurchaseDeliveryNotes:
                case PurchaseOrders:
                case (int)BoObjectTypes.oQuotations:
                case (int)BoObjectTypes.oDrafts:
                    return new Documents(this, objectType);
                case (int)BoObjectTypes.oStockTransfer:
                case InventoryTransferRequest:
                    return new StockTransfer(this, objectType);
                case (int)BoObjectTypes.oBusinessPartners:
                    return new BusinessPartners(this);
                case (int)BoObjectTypes.oPickLists:
                    return new PickLists(this);
                case (int)BoObjectTypes.oProductTrees:
                    return new ProductTrees(this);
                default:
                    throw new NotImplementedException("Business object type " + (int)objectType + " is not in the stand-in.");
            }
        }

        public CompanyService GetCompanyService()
        {
            return new CompanyService(this);
        }

        public string GetContextCookie()
        {
            return "StandIn-" + Guid.NewGuid().ToString("N");
        }

        // Single sign-on needs a running SAP Business One client, and there is none here.
        public int SetSboLoginContext(string context)
        {
            return Fail(ErrorNoClient, "No SAP Business One client is running: the login context of a client session cannot be set.");
        }

        public void GetLastError(out int errorCode, out string errorMessage)
        {
            errorCode = lastErrorCode;
            errorMessage = lastErrorMessage;
        }

        public string GetLastErrorDescription()
        {
            return lastErrorMessage;
        }

        // The open connection that Recordsets and business objects of this company run on.
        internal SqliteConnection GetOpenConnection()
        {
            if (connection == null)
            {
                throw new InvalidOperationException("The company is not connected.");
            }
            return connection;
        }

        internal void SetLastError(int errorCode, string errorMessage)
        {
            lastErrorCode = errorCode;
            lastErrorMessage = errorMessage ?? string.Empty;
        }

        private int Fail(int errorCode, string errorMessage)
        {
            SetLastError(errorCode, errorMessage);
            return errorCode;
        }

        private static string ConnectionString(string databaseFile, SqliteOpenMode mode)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = databaseFile;
            builder.Mode = mode;
            builder.Pooling = false;
            return builder.ToString();
        }

        // The file in folder whose name equals fileName, compared without regard to case.
        private static string FindFile(string folder, string fileName)
        {
            foreach (string path in Directory.GetFiles(folder))
            {
                if (string.Equals(Path.GetFileName(path), fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return path;
                }
            }
            return null;
        }

        // Creates databaseFile from schema.sql and the backup script in one transaction. Returns
        // null on success, else the reason; a failed restore leaves no database file behind.
        private static string Restore(string databaseFile, string backupFile)
        {
            string schemaFile = Path.Combine(AssemblyFolder(), "schema.sql");
            if (!File.Exists(schemaFile))
            {
                return "the stand-in's schema file '" + schemaFile + "' is missing.";
            }

            string error = null;
            try
            {
                using (SqliteConnection restoring = new SqliteConnection(ConnectionString(databaseFile, SqliteOpenMode.ReadWriteCreate)))
                {
                    restoring.Open();
                    using (SqliteTransaction transaction = restoring.BeginTransaction())
                    {
                        RunScript(restoring, transaction, File.ReadAllText(schemaFile));
                        RunScript(restoring, transaction, File.ReadAllText(backupFile));
                        transaction.Commit();
                    }
                }
            }
            catch (SqliteException ex)
            {
                error = ex.Message;
            }
            catch (IOException ex)
            {
                error = ex.Message;
            }

            if (error != null && File.Exists(databaseFile))
            {
                File.Delete(databaseFile);
            }
            return error;
        }

        private static void RunScript(SqliteConnection connection, SqliteTransaction transaction, string script)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = script;
                command.ExecuteNonQuery();
            }
        }

        private static string AssemblyFolder()
        {
            string location = typeof(Company).Assembly.Location;
            if (string.IsNullOrEmpty(location))
            {
                return AppContext.BaseDirectory;
            }
            return Path.GetDirectoryName(location);
        }

        private string ReadCompanyName()
        {
            try
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT CompnyName FROM OADM LIMIT 1";
                    object value = command.ExecuteScalar();
                    return value == null || value is DBNull ? string.Empty : Convert.ToString(value);
                }
            }
            catch (SqliteException)
            {
                return string.Empty;
            }
        }
    }

    public class CompanyService
    {
        private readonly Company company;

        internal CompanyService(Company company)
        {
            this.company = company;
        }

        // The company's administration settings; for now UniqueSerialNo keeps its default (usNone).
        public AdminInfo GetAdminInfo()
        {
            return new AdminInfo();
        }

        // Only csdiItemPriceParams is a data interface of the stand-in; any other value gives null.
        public object GetDataInterface(CompanyServiceDataInterfaces dataInterface)
        {
            if (dataInterface == CompanyServiceDataInterfaces.csdiItemPriceParams)
            {
                return new ItemPriceParams();
            }
            return null;
        }

        public ItemPriceReturnParams GetItemPrice(ItemPriceParams itemPriceParams)
        {
            throw new NotImplementedException("CompanyService.GetItemPrice is not yet in the stand-in.");
        }
    }

    public class AdminInfo
    {
        internal AdminInfo()
        {
        }

        public BoUniqueSerialNumber UniqueSerialNo { get; set; }
    }

    public class ItemPriceParams
    {
        internal ItemPriceParams()
        {
        }

        public string CardCode { get; set; }
        public string ItemCode { get; set; }
    }

    public class ItemPriceReturnParams
    {
        internal ItemPriceReturnParams()
        {
        }

        public string Currency { get; set; }
        public double Discount { get; set; }
        public double Price { get; set; }
    }
}
