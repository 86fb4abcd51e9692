using System;
using System.Runtime.InteropServices;
using Xunit;

namespace ComServiceBridge.Tests
{
    public class AppServerComAdapterTests : IClassFixture<StandInServer>
    {
        readonly StandInServer server;

        public AppServerComAdapterTests(StandInServer server)
        {
            this.server = server;
        }

        AppServerComAdapter Connect(string user = "ana", string password = "secreto")
        {
            var adapter = new AppServerComAdapter();
            adapter.Set_Appserver("127.0.0.1", server.Port);
            if (user != null)
                Assert.Equal(0, adapter.ProgramLogin(new object[] { user, password }, out _, out _));
            return adapter;
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersAnswer_AndZeroWithTheErrorWhenNoServer()
        {
            using var adapter = Connect(null);
            Assert.Equal(0, adapter.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, adapter.ProgramLogin(new object[] { "ana", "" }, out _, out error));
            Assert.Equal("Falta la clave", error);

            // Nothing listens on port 1, yet the adapter still returns 0 and puts the failure
            // text, which names the address, in error.
            using var down = new AppServerComAdapter();
            down.Set_Appserver("127.0.0.1", "1");
            Assert.Equal(0, down.ProgramLogin(new object[] { "ana", "secreto" }, out _, out error));
            Assert.Contains("127.0.0.1:1", error);
        }

        [Fact]
        public void ProviderData_GoesThroughMidasIAppServer()
        {
            using var adapter = Connect();
            Midas.IAppServer midas = adapter;
            object ownerData = null;
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("Clientes", delta, -1, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            Assert.Contains("Clientes", (object[])midas.AS_GetProviderNames());

            object parameters = new object[] { "p" };
            var records = (object[])midas.AS_GetRecords("Clientes", 1, out int recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, records);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            Assert.Equal(2, ((object[])midas.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData)).Length);

            Assert.Equal(new object[] { 2, "Luis" }, midas.AS_RowRequest("Clientes", new object[] { 2 }, 0, ref ownerData));
            parameters = new object[] { "desde", 10 };
            midas.AS_Execute("Clientes", "update", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "desde", 10 }, midas.AS_GetParams("Clientes", ref ownerData));
            Assert.Equal(new object[] { "" }, midas.AS_DataRequest("Clientes", DBNull.Value));
        }

        [Fact]
        public void ApplicationServerCalls_AreForwarded()
        {
            using var adapter = Connect();
            adapter.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(0, adapter.Generic(new object[] { "x" }, out object dataOut));
            Assert.Equal(new object[] { "E01", "x" }, dataOut);
            adapter.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new object[] { "E01", "" }, dataOut);

            Assert.Equal(0, adapter.EjecutarSQL(new object[] { "select 1" }, out dataOut, out string error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, adapter.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.NotEmpty(error);

            Assert.Equal(3, adapter.GenerarRMT(new object[] { 1, 2, 3 }));
            adapter.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "bin", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "bin/P1", "bin/P2" }, dataOut);
            adapter.ActualizarSalidas("P1");
            Assert.InRange(adapter.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LostSession_RetryingCallsLogInAgain_OthersThrowTheInactivityMessage()
        {
            using var retrying = Connect();
            var other = Connect();
            // Restart starts a new process on the same port, with no sessions and no providers.
            server.Restart();

            object ownerData = null;
            // This succeeds only if the adapter reconnects and logs in again, since the new
            // process refuses any session that has not called ProgramLogin.
            Assert.Equal(DBNull.Value, retrying.AS_ApplyUpdates("Recuperado", new object[] { new object[] { 1 } }, -1, out _, ref ownerData));
            Assert.Contains("Recuperado", (object[])retrying.AS_GetProviderNames());

            // Generic does not retry, so the lost session shows up as a COMException with the
            // inactivity message.
            var e = Assert.Throws<COMException>(() => other.Generic(new object[] { "x" }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void ServerFaults_ReachTheClientAsComException()
        {
            using var adapter = Connect();
            Assert.Contains("NoExiste", Assert.Throws<COMException>(() => adapter.AS_DataRequest("NoExiste", new object[] { 1 })).Message);

            using var notLoggedIn = Connect(null);
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => notLoggedIn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel_OrAbortsItWhenFaulted()
        {
            var adapter = Connect();
            adapter.Dispose();
            // After Dispose the call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => adapter.GenerarRMT(new object[0])).Message);

            var faulted = Connect();
            server.Restart();
            // Both calls throw on the dead channel, and Dispose must then finish without throwing.
            Assert.Throws<COMException>(() => faulted.GenerarRMT(new object[0]));
            Assert.Throws<COMException>(() => faulted.GenerarRMT(new object[0]));
            faulted.Dispose();
        }
    }
}
