using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Obdalia.Int.Platform.BSPSAPB1;

namespace BSPSAPB1.Tests
{
    /// <summary>
    /// A company database made for one test: a folder holding the company's SQL script, which the
    /// SAP stand-in restores on the first Connect, and the plug-in connected to it as host/ does.
    /// </summary>
    internal sealed class TestCompany : IDisposable
    {
        public const string Name = "TESTCO";
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "bspsapb1-" + Guid.NewGuid().ToString("N"));
        public Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1 Plugin { get; } = new Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1();

        public TestCompany(string sql = "", string sqlType = "MSSQL2016")
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, Name + ".sql"),
                "INSERT INTO OADM (CompnyName) VALUES ('Test Company');\nINSERT INTO OUSR (USERID, USER_CODE, U_NAME, PASSWORD) VALUES (1, 'manager', 'Manager', 'pw');\n" + sql);
            SqlType = sqlType;
        }

        public string SqlType { get; }

        public XmlNode ConnectRequest(params (string Name, string Value)[] overrides)
        {
            var settings = new System.Collections.Generic.Dictionary<string, string>
            {
                { "SQLSERVER.SERVERNAME", Folder }, { "SQLSERVER.USERNAME", "sa" }, { "SQLServer.Password", "pw" },
                { "SQLTYPE", SqlType }, { "SAPDATABASE", Name.ToLowerInvariant() }, { "SAPUSERNAME", "manager" }, { "SAPPassword", "pw" },
            };
            foreach (var (name, value) in overrides)
                settings[name] = value;
            var xml = "<Request><Parameters>";
            foreach (var setting in settings)
                xml += $"<Parameter Type=\"Configuration\" Name=\"{setting.Key}\">{setting.Value}</Parameter>";
            return Request(xml + "</Parameters></Request>");
        }

        public Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1 Connect()
        {
            Plugin.Connect(ConnectRequest());
            return Plugin;
        }

        public SAPbobsCOM.Company Company =>
            (SAPbobsCOM.Company)typeof(Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1).GetField("_oCompany", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Plugin);

        // The rows of a query on the company database, columns joined by '|' and rows by ';'.
        public string Query(string sql)
        {
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Folder, Name + ".db") + ";Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new System.Collections.Generic.List<string>();
            while (reader.Read())
                rows.Add(string.Join("|", System.Linq.Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
            return string.Join(";", rows);
        }

        public static XmlNode Request(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        // A request in a processing mode with Filter parameters given as "Name=Value" separated by '|',
        // after the parameters given as XML (a setting, which must come first).
        public static XmlNode FilterRequest(string mode, string filters, string parameters = "") =>
            Request($"<Request ProcessingMode=\"{mode}\"><Parameters>{parameters}" + string.Concat(filters.Split('|', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => $"<Parameter Type=\"Filter\" Name=\"{p.Split('=')[0]}\">{p.Split('=')[1]}</Parameter>")) + "</Parameters></Request>");

        // The given attributes (severity, message, key and id when none is given) of each status of a
        // response, joined by '|', the statuses by ';'.
        public static string Statuses(XmlNode response, params string[] attributes) =>
            string.Join(";", response.SelectNodes("//Status").Cast<XmlNode>().Select(status => string.Join("|",
                (attributes.Length > 0 ? attributes : new[] { "StatusSeverity", "StatusMessage", "TransactionKey", "TransactionID" }).Select(a => status.Attributes[a]?.Value))));

        public void Dispose()
        {
            if (Company != null && Company.Connected)
                Plugin.Disconnect();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
