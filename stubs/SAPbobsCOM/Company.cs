// Stand-in for SAP Business One's DI API (SAPbobsCOM): Company, CompanyService (with its blanket
// agreements service), AdminInfo, ItemPriceParams and ItemPriceReturnParams.
// Company connects for real to a SQLite company database on this machine. Server names a folder
// (or a .db file directly); the company database is <Server>/<CompanyDB>.db, matched without regard
// to case. If only <Server>/<CompanyDB>.sql exists (a company backup as SQL text), Connect restores
// it: it creates <CompanyDB>.db from schema.sql (beside this assembly) and then runs the backup.
// UserName and Password must be a user of the company and its password (OUSR.USER_CODE, PASSWORD).
// Every Recordset and business object of a Company uses the Company's one SqliteConnection, on
// which the company database is attached under CompanyDB beside the catalog tables of both SQL
// dialects (see OpenCompanyDatabase).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SAPbobsCOM
{
    public class Company
    {
        private const int ErrorDatabaseNotFound = -2;
        private const int ErrorRestoreFailed = -3;
        private const int ErrorOpenFailed = -4;
        private const int ErrorNoClient = -5;
        private const int ErrorLicenseRefused = -6;
        private const int ErrorLoginRefused = -7;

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

            SqliteConnection opened = new SqliteConnection(ConnectionString(":memory:", SqliteOpenMode.ReadWrite));
            try
            {
                opened.Open();
                OpenCompanyDatabase(opened, databaseFile, string.IsNullOrEmpty(CompanyDB) ? Path.GetFileNameWithoutExtension(databaseFile) : CompanyDB);
                // The SAP user logs in with the password that the company's users (OUSR) hold for it.
                using (SqliteCommand command = opened.CreateCommand())
                {
                    command.CommandText = "SELECT count(*) FROM OUSR WHERE USER_CODE = @user AND PASSWORD = @password";
                    command.Parameters.AddWithValue("@user", UserName);
                    command.Parameters.AddWithValue("@password", Password);
                    if (Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) == 0)
                    {
                        opened.Dispose();
                        return Fail(ErrorLoginRefused, "User '" + UserName + "' could not log in to company '" + CompanyDB + "': wrong user name or password.");
                    }
                }
                connection = opened;
            }
            catch (SqliteException ex)
            {
                opened.Dispose();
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

        // The connection's own (main) database is an empty one in memory. The company database is
        // attached under the company's schema name, so HANA's "SCHEMA"."OITM" and "SCHEMA"."OITM"."col"
        // find it (SQLite matches the name without regard to case), and unqualified names find its
        // tables as no other database has them. Beside it stand the catalog tables the plug-in reads,
        // built from the company tables' own columns: SQL Server's INFORMATION_SCHEMA.COLUMNS and
        // sysobjects/syscolumns/systypes, HANA's SYS.TABLE_COLUMNS, PUBLIC.TABLE_COLUMNS and
        // TABLE_COLUMNS (with CURRENT_SCHEMA, which HANA's catalog queries compare SCHEMA_NAME with,
        // as a column), and HANA's one-row dummy. Then the SQL functions of both dialects.
        private static void OpenCompanyDatabase(SqliteConnection opened, string databaseFile, string schema)
        {
            Execute(opened, "ATTACH DATABASE $file AS $schema", "$file", databaseFile, "$schema", schema);
            Execute(opened, "ATTACH DATABASE ':memory:' AS INFORMATION_SCHEMA; ATTACH DATABASE ':memory:' AS SYS; ATTACH DATABASE ':memory:' AS PUBLIC;"
                + "CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_CATALOG TEXT, TABLE_SCHEMA TEXT, TABLE_NAME TEXT, COLUMN_NAME TEXT, ORDINAL_POSITION INTEGER, DATA_TYPE TEXT);"
                + "CREATE TABLE SYS.TABLE_COLUMNS (SCHEMA_NAME TEXT, TABLE_NAME TEXT, COLUMN_NAME TEXT, POSITION INTEGER, DATA_TYPE_NAME TEXT, CURRENT_SCHEMA TEXT);"
                + "CREATE TABLE sysobjects (id INTEGER, name TEXT, xtype TEXT); CREATE TABLE syscolumns (id INTEGER, name TEXT, xtype INTEGER, colid INTEGER);"
                + "CREATE TABLE systypes (name TEXT, xtype INTEGER); CREATE TABLE dummy (DUMMY TEXT);");
            Execute(opened, "INSERT INTO dummy VALUES ($x)", "$x", "X");

            // Each company column with its table's number and its type's names (by the declared
            // type's first word; any other type counts as nvarchar).
            Execute(opened, "CREATE TEMP TABLE column_types (declared TEXT, name TEXT, xtype INTEGER, hana TEXT)");
            foreach (string[] type in ColumnTypes)
            {
                Execute(opened, "INSERT INTO column_types VALUES ($declared, $name, $xtype, $hana)", "$declared", type[0], "$name", type[1], "$xtype", type[2], "$hana", type[3]);
            }
            Execute(opened, "CREATE TEMP TABLE company_columns AS SELECT dense_rank() OVER (ORDER BY t.name) AS id, t.name AS tbl, c.name AS col, c.cid + 1 AS pos,"
                + " IFNULL(k.name, $nvarchar) AS type, IFNULL(k.xtype, $nvarcharType) AS xtype, IFNULL(k.hana, $hanaNvarchar) AS hana"
                + " FROM pragma_table_list t JOIN pragma_table_info(t.name, t.schema) c"
                + " LEFT JOIN column_types k ON k.declared = upper(trim(substr(c.type, 1, instr(c.type || $open, $open) - 1)))"
                + " WHERE t.schema = $db AND t.type = $table AND t.name NOT LIKE $system",
                "$nvarchar", "nvarchar", "$nvarcharType", 231, "$hanaNvarchar", "NVARCHAR", "$open", "(", "$db", schema, "$table", "table", "$system", "sqlite%");
            Execute(opened, "INSERT INTO INFORMATION_SCHEMA.COLUMNS SELECT $db, $dbo, tbl, col, pos, type FROM company_columns;"
                + "INSERT INTO SYS.TABLE_COLUMNS SELECT $db, tbl, col, pos, hana, $db FROM company_columns;"
                + "CREATE TABLE PUBLIC.TABLE_COLUMNS AS SELECT * FROM SYS.TABLE_COLUMNS; CREATE TABLE main.TABLE_COLUMNS AS SELECT * FROM SYS.TABLE_COLUMNS;"
                + "INSERT INTO sysobjects SELECT DISTINCT id, tbl, $u FROM company_columns; INSERT INTO syscolumns SELECT id, col, xtype, pos FROM company_columns;"
                // sysname shares nvarchar's xtype, as in SQL Server.
                + "INSERT INTO systypes SELECT DISTINCT name, xtype FROM column_types; INSERT INTO systypes VALUES ($sysname, $nvarcharType);"
                + "DROP TABLE temp.company_columns; DROP TABLE temp.column_types;",
                "$db", schema, "$dbo", "dbo", "$u", "U", "$sysname", "sysname", "$nvarcharType", 231);

            SqlDialect.RegisterFunctions(opened);
        }

        // A company column's declared type (its first word) as SQL Server names it (with its xtype)
        // and as HANA names it.
        private static readonly string[][] ColumnTypes =
        {
            new[] { "NVARCHAR", "nvarchar", "231", "NVARCHAR" },
            new[] { "VARCHAR", "varchar", "167", "VARCHAR" },
            new[] { "CHAR", "char", "175", "CHAR" },
            new[] { "NTEXT", "ntext", "99", "NCLOB" },
            new[] { "TEXT", "ntext", "99", "NCLOB" },
            new[] { "INTEGER", "int", "56", "INTEGER" },
            new[] { "INT", "int", "56", "INTEGER" },
            new[] { "SMALLINT", "smallint", "52", "SMALLINT" },
            new[] { "NUMERIC", "numeric", "108", "DECIMAL" },
            new[] { "DECIMAL", "numeric", "108", "DECIMAL" },
            new[] { "REAL", "float", "62", "DOUBLE" },
            new[] { "FLOAT", "float", "62", "DOUBLE" },
            new[] { "DATETIME", "datetime", "61", "TIMESTAMP" },
            new[] { "DATE", "datetime", "61", "TIMESTAMP" },
        };

        // Runs sql with the given parameters, as name, value pairs.
        private static void Execute(SqliteConnection opened, string sql, params object[] parameters)
        {
            using (SqliteCommand command = opened.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                }
                command.ExecuteNonQuery();
            }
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
                    SqlDialect.RegisterFunctions(restoring);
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

        // The company's administration settings: UniqueSerialNo is usMfrSerialNo when OADM.UniqSerNum
        // is 'M', else usNone.
        public AdminInfo GetAdminInfo()
        {
            object unique = CompanyData.Scalar(company, "SELECT UniqSerNum FROM OADM LIMIT 1");
            return new AdminInfo { UniqueSerialNo = "M".Equals(unique) ? BoUniqueSerialNumber.usMfrSerialNo : BoUniqueSerialNumber.usNone };
        }

        // The blanket agreements service is the stand-in's only business service.
        public object GetBusinessService(ServiceTypes serviceType)
        {
            if (serviceType == ServiceTypes.BlanketAgreementsService)
            {
                return new BlanketAgreementsService(company);
            }
            throw new NotImplementedException("Business service " + serviceType + " is not in the stand-in.");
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

        // The partner's price of the item from the company data: with a special price (OSPP) its price
        // list's price, discount and currency; otherwise the price of the partner's price list
        // (OCRD.ListNum, ITM1) with no discount. Price is the price before the discount (0 when the list
        // has none). An unknown partner throws.
        public ItemPriceReturnParams GetItemPrice(ItemPriceParams itemPriceParams)
        {
            Dictionary<string, object> row = CompanyData.Rows(company,
                "SELECT ITM1.Price, COALESCE(OSPP.Currency, ITM1.Currency) AS Currency, COALESCE(OSPP.Discount, 0) AS Discount " +
                "FROM OCRD LEFT JOIN OSPP ON OSPP.CardCode = OCRD.CardCode AND OSPP.ItemCode = @p1 " +
                "LEFT JOIN ITM1 ON ITM1.ItemCode = @p1 AND ITM1.PriceList = COALESCE(OSPP.ListNum, OCRD.ListNum) " +
                "WHERE OCRD.CardCode = @p0", itemPriceParams.CardCode, itemPriceParams.ItemCode).FirstOrDefault();
            if (row == null)
            {
                throw new InvalidOperationException("Business partner '" + itemPriceParams.CardCode + "' does not exist.");
            }
            return new ItemPriceReturnParams
            {
                Price = row["Price"] == null ? 0 : Convert.ToDouble(row["Price"], CultureInfo.InvariantCulture),
                Currency = ColumnValues.Text(row["Currency"]),
                Discount = Convert.ToDouble(row["Discount"], CultureInfo.InvariantCulture)
            };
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
