// Stand-in for the application server: it hosts ISalmiService over net.tcp on one in-memory SQLite
// database, where a provider is the table of that name. It is not the real server.
// Start: mono AppServer.exe PORT SERVICE; it stops when a line is read or its standard input closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmSalmiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class SalmiService : ISalmiService
    {
        static readonly SqliteConnection Db = Open();
        string user = "", company = "";

        static SqliteConnection Open()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            return db;
        }

        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/" + args[1];
            var host = new ServiceHost(typeof(SalmiService));
            host.AddServiceEndpoint(typeof(ISalmiService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("AppServer listening on " + address);
            Console.ReadLine();
            Environment.Exit(0);
        }

        /// <summary>Runs sql with values bound as @p1, @p2, ...; fills rows and returns their count, or the rows changed.</summary>
        static int Run(string sql, object[] values, List<object[]> rows)
        {
            lock (Db)
                using (var cmd = new SqliteCommand(sql, Db))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        return reader.FieldCount > 0 ? rows.Count : reader.RecordsAffected;
                    }
                }
        }

        static List<object[]> Query(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            Run(sql, values, rows);
            return rows;
        }

        /// <summary>The provider's table name, quoted; an unknown provider is a fault.</summary>
        static string Table(string provider)
        {
            if (Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p1", provider).Count == 0)
                throw new FaultException("Unknown provider: " + provider);
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        static string Lines(IEnumerable<object> values) { return string.Join("\n", values); }

        static byte[] Packet(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(Lines(rows.Select(row => string.Join("\t", row))));
        }

        static IEnumerable<object[]> Unpack(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split('\n').Select(line => line.Split('\t'));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            if (name == "")
            {
                pDataOUT = new object[0];
                pStError = "A user is required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN) { company = Convert.ToString(pDataIN[0]); }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() { return DateTime.Now; }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("CREATE TABLE IF NOT EXISTS SALIDAS (CODPROG TEXT, FECHA TEXT)");
            Query("INSERT INTO SALIDAS VALUES (@p1, @p2)", pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) { return pDataIN.Length; }

        public object AS_GetProviderNames()
        {
            return Lines(Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = CommandText != "" ? CommandText : "SELECT * FROM " + Table(ProviderName);
            var rows = Query(sql, Params);
            if (Count >= 0)
                rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string table = Table(ProviderName);
            var errors = new List<object>();
            foreach (var row in Unpack(Delta))
            {
                try { Query("INSERT INTO " + table + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + (i + 1))) + ")", row); }
                catch (SqliteException e) { errors.Add(e.Message); }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : Lines(errors);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Lines(Query("PRAGMA table_info(" + Table(ProviderName) + ")").Select(column => column[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Packet(Query("SELECT * FROM " + Table(ProviderName)).Where(row => Convert.ToString(row[0]) == Convert.ToString(Row)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data) { return Packet(new[] { Data }); }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var rows = new List<object[]>();
            try
            {
                int count = Run(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray(), rows);
                pDataOUT = rows.Select(row => (object)string.Join("\t", row)).ToArray();
                pStError = "";
                return count;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return -1;
            }
        }
    }
}
