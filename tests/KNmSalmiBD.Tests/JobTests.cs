using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace KNmSalmiBD.Tests
{
    /// <summary>
    /// Each test starts its own server: Mono's listener drops a connection that comes in while it is
    /// still closing the one before, and the caller then waits for ever.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server is already listening
        /// when the constructor calls Connect.
        /// </summary>
        readonly Server server = new Server();
        readonly KNmSalmi salmi;
        /// <summary>
        /// Passed by ref to every AS_ call; the stub never reads or writes it.
        /// </summary>
        object ownerData = null;

        /// <summary>
        /// Connect logs in as "ana"; the Generic test expects that user back.
        /// </summary>
        public JobTests() { salmi = server.Connect(); }

        /// <summary>
        /// The client is disposed before the server is stopped.
        /// </summary>
        public void Dispose() { salmi.Dispose(); server.Dispose(); }

        /// <summary>
        /// The packets are UTF-8 text, with rows joined by newlines and fields by tabs; a result
        /// that is not a byte[] throws InvalidCastException here.
        /// </summary>
        static string Text(object packet) { return Encoding.UTF8.GetString((byte[])packet); }

        /// <summary>Makes the table through EjecutarSQL and fills it through AS_ApplyUpdates.</summary>
        void MakeTable(string table)
        {
            object dataOut;
            string error;
            int errorCount;
            // The result of the CREATE is not checked, so a failure shows up only in the assertion
            // after it.
            salmi.EjecutarSQL(new object[] { "CREATE TABLE " + table + " (ID INTEGER, NOMBRE TEXT)" }, out dataOut, out error);
            // The delta is three rows of ID and NOMBRE. With no errors the stub returns null, and
            // the test expects DBNull.Value back.
            Assert.Equal(DBNull.Value, salmi.AS_ApplyUpdates(table, Encoding.UTF8.GetBytes("1\tAna\n2\tLuis\n3\tEva"), -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        /// <summary>The rows that EjecutarSQL reads for {sql, values...}.</summary>
        object[] Select(params object[] input)
        {
            object dataOut;
            string error;
            salmi.EjecutarSQL(input, out dataOut, out error);
            // Each element is one row, with its fields joined by tabs.
            return (object[])dataOut;
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroAndTheUser()
        {
            object dataOut;
            string error;
            // The stub reads only pDataIN[0], so "clave" is ignored and dataOut holds just the
            // user.
            Assert.Equal(0, salmi.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        }

        [Fact]
        public void ProgramLogin_WithoutUser_ReturnsOneAndTheErrorText()
        {
            object dataOut;
            string error;
            Assert.Equal(1, salmi.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("A user is required", error);
        }

        [Fact]
        public void AS_GetRecords_ReadsAtMostCountRows_OrRunsCommandTextWithParams()
        {
            MakeTable("RECORDS");
            int recsOut;
            object parameters = DBNull.Value;
            // An empty CommandText reads the whole table, and Count 2 keeps the first two of the
            // three rows.
            Assert.Equal("1\tAna\n2\tLuis", Text(salmi.AS_GetRecords("RECORDS", 2, out recsOut, 0, "", ref parameters, ref ownerData)));
            Assert.Equal(2, recsOut);
            parameters = new object[] { 2, "Eva" };
            // Count -1 fails the stub's Count >= 0 check, so no limit applies. @p1 = 2 matches
            // Luis and @p2 = "Eva" matches Eva.
            Assert.Equal("2\tLuis\n3\tEva", Text(salmi.AS_GetRecords("RECORDS", -1, out recsOut, 0,
                "SELECT * FROM RECORDS WHERE ID = @p1 OR NOMBRE = @p2", ref parameters, ref ownerData)));
            // The test expects the ref parameters to come back as an empty string.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_InputRules()
        {
            MakeTable("RULES");
            int recsOut;
            object parameters = DBNull.Value;
            // A null CommandText with DBNull parameters is expected to read the whole table, which
            // gives three lines.
            Assert.Equal(3, Text(salmi.AS_GetRecords("RULES", -1, out recsOut, 0, null, ref parameters, ref ownerData)).Split('\n').Length);
            Assert.Equal("", parameters);
            // A single value that is not an array is expected to be bound as @p1.
            parameters = 3;
            Assert.Equal("3\tEva", Text(salmi.AS_GetRecords("RULES", -1, out recsOut, 0, "SELECT * FROM RULES WHERE ID = @p1", ref parameters, ref ownerData)));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsTheRows_AndReturnsTheFailedRowsErrors()
        {
            MakeTable("UPDATES");
            Assert.Equal(new object[] { "1\tAna", "2\tLuis", "3\tEva" }, Select("SELECT * FROM UPDATES"));
            int errorCount;
            // Row "4\tRoy" fits the two columns, but "5\tSol\textra" has three fields. SQLite
            // rejects that insert, the stub catches it, and one error comes back.
            object result = salmi.AS_ApplyUpdates("UPDATES", Encoding.UTF8.GetBytes("4\tRoy\n5\tSol\textra"), -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("3 values", (string)result);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheTables()
        {
            MakeTable("PROVIDERS");
            // The stub joins the table names with newlines, so the list is split before the
            // membership check.
            Assert.Contains("PROVIDERS", ((string)salmi.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void AS_GetParams_ReturnsTheColumnNames()
        {
            MakeTable("PARAMS");
            Assert.Equal("ID\nNOMBRE", salmi.AS_GetParams("PARAMS", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheRowWithThatKey()
        {
            MakeTable("ROWS");
            // The stub compares the key with each row's first column as strings, so 2 matches "2".
            Assert.Equal("2\tLuis", Text(salmi.AS_RowRequest("ROWS", 2, 0, ref ownerData)));
        }

        [Fact]
        public void AS_DataRequest_ReturnsTheData_AndSendsDBNullAsEmpty()
        {
            Assert.Equal("a\t1", Text(salmi.AS_DataRequest("ANY", new object[] { "a", 1 })));
            // A packet of one empty row decodes to "".
            Assert.Equal("", Text(salmi.AS_DataRequest("ANY", DBNull.Value)));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParam()
        {
            MakeTable("EXECUTE");
            object parameters = "Luis";
            // The single string is bound as @p1, so only Luis's row is deleted.
            salmi.AS_Execute("EXECUTE", "DELETE FROM EXECUTE WHERE NOMBRE = @p1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "1\tAna", "3\tEva" }, Select("SELECT * FROM EXECUTE"));
        }

        [Fact]
        public void Generic_ReturnsTheSessionUserAndCompany_AndSendsDBNullAsEmpty()
        {
            // The company is kept in the session's service instance, next to the user from login.
            salmi.AsignaEmpresa(new object[] { "ACME" });
            object dataOut;
            // The stub returns the caller's input count, 2, and prefixes the data with user and
            // company.
            Assert.Equal(2, salmi.Generic(new object[] { "x", 7 }, out dataOut));
            Assert.Equal(new object[] { "ana", "ACME", "x", 7 }, (object[])dataOut);
            // DBNull is expected to arrive as one empty string, so the count is 1 and the data
            // ends with "".
            Assert.Equal(1, salmi.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "ACME", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            // The one-minute margin on each side allows for the round trip.
            Assert.InRange(salmi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_AddsTheProgramToSalidas()
        {
            salmi.ActualizarSalidas("NOMINA");
            // The stub creates SALIDAS on its first insert.
            Assert.Equal(new object[] { "NOMINA" }, Select("SELECT CODPROG FROM SALIDAS WHERE CODPROG = @p1", "NOMINA"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
        {
            object dataOut;
            salmi.BuscarPathProgramaArreglo(new object[] { "NOM", "RH" }, "-p", "A", "7", out dataOut);
            // Each path is code + ".exe " + params + " " + type + " " + user.
            Assert.Equal(new object[] { "NOM.exe -p A 7", "RH.exe -p A 7" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            // The stub returns the length of the input array.
            Assert.Equal(3, salmi.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheRowsRead_OrTheErrorText()
        {
            MakeTable("SQL");
            object dataOut;
            string error;
            // The query has result columns, so Run returns the row count; @p1 = 2 selects Luis and
            // Eva.
            Assert.Equal(2, salmi.EjecutarSQL(new object[] { "SELECT NOMBRE FROM SQL WHERE ID >= @p1", 2 }, out dataOut, out error));
            Assert.Equal(new object[] { "Luis", "Eva" }, (object[])dataOut);
            // The SqliteException is caught in the stub, which then returns -1 and the message.
            Assert.Equal(-1, salmi.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ServiceFaults_ReachTheCallerAsCOMException()
        {
            int recsOut;
            object parameters = DBNull.Value;
            // The stub's FaultException is expected to reach the caller as a COMException carrying
            // the fault's text.
            Assert.Equal("Unknown provider: NONE",
                Assert.Throws<COMException>(() => salmi.AS_GetRecords("NONE", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
            // The stub's AS_Execute has no catch, so the SQLite error leaves the service and is
            // expected to surface as a COMException.
            Assert.Contains("syntax error",
                Assert.Throws<COMException>(() => salmi.AS_Execute("ANY", "SELEC 1", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            salmi.Dispose();
            // After Dispose, a call is expected to fail with a COMException that names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => salmi.BuscarFechaServidor()).Message);
        }
    }
}
