using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmAsfheBD.Tests
{
    /// <summary>
    /// xUnit builds one AppServerFixture for all tests in this class and disposes it after the last
    /// one.
    /// </summary>
    public class KNmAsfheTests : IClassFixture<AppServerFixture>
    {
        private const string Provider = AppServerFixture.Provider;
        private readonly AppServerFixture fixture;

        public KNmAsfheTests(AppServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Gives a client already logged in as "ana"; if the login fails, the Assert fails the
        /// calling test at once. The caller owns the client and must dispose it.
        /// </summary>
        private KNmAsfhe Conectado()
        {
            KNmAsfhe server = new KNmAsfhe();
            server.Set_Appserver("127.0.0.1", fixture.Port);
            object dataOut;
            string txtError;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out txtError));
            return server;
        }

        [Fact]
        public void ProgramLogin_ReturnsUser_ErrorText_OrConnectionError()
        {
            using (KNmAsfhe server = new KNmAsfhe())
            {
                server.Set_Appserver("127.0.0.1", fixture.Port);
                object dataOut;
                string txtError;
                // An empty password gives code 1 and the server's text, with no exception.
                Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out txtError));
                Assert.Equal("Usuario o clave vacíos", txtError);
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out txtError));
                Assert.Equal(new object[] { "ana" }, dataOut);
            }
            using (KNmAsfhe server = new KNmAsfhe())
            {
                // Nothing listens on a port that PuertoLibre just freed, so a failed connection
                // must come back as code 1 and a non-empty text rather than as an exception.
                server.Set_Appserver("127.0.0.1", AppServerFixture.PuertoLibre());
                object dataOut;
                string txtError;
                Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out txtError));
                Assert.False(string.IsNullOrEmpty(txtError));
            }
        }

        [Fact]
        public void DataProvider_Reads()
        {
            using (KNmAsfhe server = Conectado())
            {
                int recsOut;
                object parametros = 5;
                object ownerData = null;
                // The scalar 5 reaches the server as the one-element array { 5 }, so RecsOut is 1,
                // and the null command arrives as "". Afterwards the ref argument holds "".
                Assert.Equal(new object[] { Provider, "", 5 }, server.AS_GetRecords(Provider, -1, out recsOut, 0, null, ref parametros, ref ownerData));
                Assert.Equal(1, recsOut);
                Assert.Equal("", parametros);
                parametros = DBNull.Value;
                // A DBNull.Value parameter comes back as an "" element.
                Assert.Equal(new object[] { Provider, "SELECT 1", "" }, server.AS_GetRecords(Provider, -1, out recsOut, 0, "SELECT 1", ref parametros, ref ownerData));

                // With one provider, the comma-joined list is just its name.
                Assert.Equal(Provider, server.AS_GetProviderNames());
                Assert.Equal(new object[] { Provider }, server.AS_GetParams(Provider, ref ownerData));
                Assert.Equal("fila", server.AS_RowRequest(Provider, "fila", 0, ref ownerData));
                Assert.Equal(new object[] { "" }, server.AS_DataRequest(Provider, DBNull.Value));
            }
        }

        [Fact]
        public void DataProvider_Writes()
        {
            using (KNmAsfhe server = Conectado())
            {
                int errorCount;
                object parametros = null;
                object ownerData = null;
                Assert.Same(DBNull.Value, server.AS_ApplyUpdates(Provider, new object[] { 1 }, 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                // Passes as long as no exception is thrown.
                server.AS_Execute(Provider, "DELETE FROM EMPLEADOS", ref parametros, ref ownerData);
            }
        }

        [Fact]
        public void Generic_AfterAsignaEmpresa()
        {
            using (KNmAsfhe server = Conectado())
            {
                object dataOut;
                // The first element becomes the company for this session. Generic puts user and
                // company ahead of the input and returns the input's length: { "a", 2 } gives 2
                // and { "ana", "EMP01", "a", 2 }.
                server.AsignaEmpresa(new object[] { "EMP01" });
                Assert.Equal(2, server.Generic(new object[] { "a", 2 }, out dataOut));
                Assert.Equal(new object[] { "ana", "EMP01", "a", 2 }, dataOut);
                // A DBNull.Value input arrives as the single element "", so the count is 1.
                Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "ana", "EMP01", "" }, dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            using (KNmAsfhe server = Conectado())
            {
                // Server and test share the machine's clock, so a wide window only checks that the
                // date comes from a clock.
                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
            }
        }

        [Fact]
        public void ProgramPaths_Salidas_AndRMT()
        {
            using (KNmAsfhe server = Conectado())
            {
                object dataOut;
                server.BuscarPathProgramaArreglo(new object[] { "NMP01", "NMP02" }, "-p", "A", "7", out dataOut);
                Assert.Equal(new object[] { "NMP01 -p A 7", "NMP02 -p A 7" }, dataOut);
                server.ActualizarSalidas("NMP01");
                Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void EjecutarSQL_ReturnsStatement_OrErrorText()
        {
            using (KNmAsfhe server = Conectado())
            {
                object dataOut;
                string error;
                Assert.Equal(0, server.EjecutarSQL(new object[] { "UPDATE T SET A = 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "UPDATE T SET A = 1" }, dataOut);
                Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("La sentencia SQL está vacía", error);
            }
        }

        [Fact]
        public void Errors_BecomeCOMException()
        {
            using (KNmAsfhe server = Conectado())
            {
                int recsOut;
                object parametros = null;
                object ownerData = null;
                // The server's fault text becomes the COMException message unchanged.
                Assert.Equal("Proveedor desconocido: OTRO", Assert.Throws<COMException>(() => server.AS_GetRecords("OTRO", -1, out recsOut, 0, "", ref parametros, ref ownerData)).Message);
                Assert.Equal("El comando está vacío", Assert.Throws<COMException>(() => server.AS_Execute(Provider, "", ref parametros, ref ownerData)).Message);
            }
            // A client that was never pointed at a server and never logged in also throws
            // COMException.
            Assert.Throws<COMException>(() => new KNmAsfhe().BuscarFechaServidor());
        }

        [Fact]
        public void LostConnection_RetriesOnlyWhereMeant()
        {
            // The two channels that are not retried stay broken, and are still disposed without error.
            KNmAsfhe execute = Conectado();
            KNmAsfhe generic = Conectado();
            using (KNmAsfhe sql = Conectado())
            {
                fixture.Restart();

                object dataOut;
                string error;
                // This succeeds only if EjecutarSQL reconnects and logs in again by itself after
                // the restart.
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1" }, dataOut);
                // Runs on the session that EjecutarSQL reopened; "ana" as the first element shows
                // the new session was logged in with the same user.
                Assert.Equal(0, sql.Generic(new object[0], out dataOut));
                Assert.Equal("ana", ((object[])dataOut)[0]);
            }

            object parametros = null;
            object ownerData = null;
            // AS_Execute is not retried, so the broken channel shows up as COMException.
            Assert.Throws<COMException>(() => execute.AS_Execute(Provider, "DELETE FROM T", ref parametros, ref ownerData));
            object generico;
            // Generic is not retried either; its message ends with the text that asks the user to
            // log in again.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                Assert.Throws<COMException>(() => generic.Generic(new object[0], out generico)).Message);
            execute.Dispose();
            generic.Dispose();
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            KNmAsfhe server = Conectado();
            server.Dispose();
            // After Dispose a call throws COMException instead of reconnecting.
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
