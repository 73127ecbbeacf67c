/*
 * These tests restart the server process on the same port under clients that logged in beforehand.
 * The new process starts with an empty database and no sessions. The tests expect some members to
 * reconnect and replay the earlier login, a replayed login that fails to throw its error text, and
 * Generic to throw without retrying.
 */
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace KNmSalmiBD.Tests
{
    /// <summary>Each test restarts its own server on the same port under clients that logged in before.</summary>
    public class ReconnectTests
    {
        object ownerData = null;

        [Fact]
        public void AfterARestart_TheRetryingMembersReconnectAndReplayTheLogin()
        {
            using (var server = new Server())
            {
                KNmSalmi records = server.Connect(), updates = server.Connect(), sql = server.Connect();
                server.Restart();
                object dataOut;
                string error;
                // The restart cleared the database, so the table is created on the new server.
                sql.EjecutarSQL(new object[] { "CREATE TABLE NEW (NAME TEXT)" }, out dataOut, out error);

                int count;
                Assert.Equal(System.DBNull.Value, updates.AS_ApplyUpdates("NEW", Encoding.UTF8.GetBytes("Ana"), -1, out count, ref ownerData));
                object parameters = System.DBNull.Value;
                Assert.Equal("Ana", Encoding.UTF8.GetString((byte[])records.AS_GetRecords("NEW", -1, out count, 0, "", ref parameters, ref ownerData)));
                Assert.Equal(1, sql.EjecutarSQL(new object[] { "SELECT NAME FROM NEW" }, out dataOut, out error));
                Assert.Equal(new object[] { "Ana" }, (object[])dataOut);

                // Generic returns the session user first, so "ana" shows that the login was
                // replayed on the new session.
                records.Generic(new object[0], out dataOut);
                Assert.Equal("ana", ((object[])dataOut)[0]);
            }
        }

        [Fact]
        public void AfterARestart_AFailedReplayedLoginOrAMemberWithoutRetryThrows()
        {
            using (var server = new Server())
            {
                // Connect ignores the login result, so noUser's login with "" has already failed.
                KNmSalmi noUser = server.Connect(""), generic = server.Connect();
                server.Restart();
                int recsOut;
                object parameters = System.DBNull.Value, dataOut;
                Assert.Equal("A user is required",
                    Assert.Throws<COMException>(() => noUser.AS_GetRecords("ANY", -1, out recsOut, 0, "SELECT 1", ref parameters, ref ownerData)).Message);
                // generic has made no call since the restart.
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => generic.Generic(new object[0], out dataOut)).Message);
            }
        }
    }
}
