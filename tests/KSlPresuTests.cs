using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerStandIn;
using KSlPresuBD;
using Xunit;

namespace KSlPresuBD.Tests
{
    /// <summary>
    /// Drives a real KSlPresu, as the desktop client does, against the application server stand-in
    /// started in-process on a free loopback port.
    /// </summary>
    public class KSlPresuTests : IDisposable
    {
        /// <summary>
        /// A failed call is expected to end its COMException message with this text when the
        /// channel is lost and the call is not retried, or when the call times out.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        AppServer server = new AppServer(0);
        readonly KSlPresu presu = new KSlPresu();
        object owner, dataOut;
        string error;
        int count;

        public KSlPresuTests()
        {
            server.Start();
            // The port is read after Start, because a listener made with port 0 only gets its real
            // port once it is started.
            presu.Set_Appserver("localhost", server.Port.ToString());
        }

        public void Dispose()
        {
            presu.Dispose();
            server.Stop();
        }

        int Login(KSlPresu client, string password)
        {
            return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Apply(KSlPresu client, object record)
        {
            client.AS_ApplyUpdates("Usuarios", record, 0, out count, ref owner);
        }

        object GetRecords(object parameters)
        {
            return presu.AS_GetRecords("Usuarios", -1, out count, 0, null, ref parameters, ref owner);
        }

        /// <summary>Stops the stand-in, which cuts the channel, and starts a new one on the same port.</summary>
        void Restart()
        {
            int port = server.Port;
            server.Stop();
            server = new AppServer(port);
            server.Start();
        }

        [Fact]
        public void ProgramLoginAcceptsAndRefuses()
        {
            Assert.Equal(1, Login(presu, ""));
            Assert.Equal("The password is missing", error);
            Assert.Null(dataOut);
            Assert.Equal(0, Login(presu, "secreto"));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ReadsProviderData()
        {
            Login(presu, "secreto");
            Apply(presu, new object[] { 1, "Ana" });
            Apply(presu, new object[] { 2, "Luis" });
            // Records come back in the order they were applied, and the parameters sent here are
            // what AS_GetParams returns below.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, GetRecords(new object[] { "a", 7 }));
            Assert.Equal(2, count);
            Assert.Equal("Usuarios", presu.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", 7 }, presu.AS_GetParams("Usuarios", ref owner));
            Assert.Equal("fila", presu.AS_RowRequest("Usuarios", "fila", 1, ref owner));
            Assert.Equal(new object[] { "dato" }, presu.AS_DataRequest("Usuarios", new object[] { "dato" }));
        }

        [Fact]
        public void WritesProviderData()
        {
            Login(presu, "secreto");
            Assert.Equal(DBNull.Value, presu.AS_ApplyUpdates("Usuarios", new object[] { 1, "Ana" }, 0, out count, ref owner));
            Assert.Equal(0, count);
            object parameters = new object[] { "x" };
            presu.AS_Execute("Usuarios", "update", ref parameters, ref owner);
            Assert.Equal(new object[] { "x" }, presu.AS_GetParams("Usuarios", ref owner));
        }

        [Fact]
        public void TimedOutUpdateIsNotSentAgain()
        {
            Login(presu, "secreto");
            ((IContextChannel)typeof(KSlPresu).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(presu)).OperationTimeout = TimeSpan.FromSeconds(1);
            // Holding the stand-in's store keeps the update from being applied until the client has timed out.
            lock (typeof(AppServer).GetField("providers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server))
            {
                Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => Apply(presu, "r")).Message);
            }
            // The test expects a single r: the update held back by the lock is applied once, and
            // the timed-out call is not repeated.
            Assert.Equal(new object[] { "r" }, GetRecords(DBNull.Value));
        }

        [Fact]
        public void Generic()
        {
            Login(presu, "secreto");
            Assert.Equal(2, presu.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Login(presu, "secreto");
            Assert.InRange(presu.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArregloAndActualizarSalidas()
        {
            Login(presu, "secreto");
            presu.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "P01" }, dataOut);
            presu.ActualizarSalidas("P01");
        }

        [Fact]
        public void AsignaEmpresaSetsTheSessionCompany()
        {
            // Enter prints every call with the session's user and company, so the test reads the
            // console rather than a result; Console.Out is restored in finally because it is
            // process-wide.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Login(presu, "secreto");
                presu.AsignaEmpresa(new object[] { "01" });
                presu.GenerarRMT(new object[] { "x" });
            }
            finally
            {
                Console.SetOut(console);
            }
            // The company set by AsignaEmpresa stays in the session and shows on the next call's
            // line.
            Assert.Contains("GenerarRMT user=ana company=01", log.ToString());
        }

        [Fact]
        public void GenerarRMT()
        {
            Login(presu, "secreto");
            Assert.Equal(3, presu.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login(presu, "secreto");
            Assert.Equal(0, presu.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, presu.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The SQL text is missing", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            new KSlPresu().Dispose();
            Login(presu, "secreto");
            presu.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => presu.Generic(new object[0], out dataOut)).Message);
        }

        [Fact]
        public void ShapesInputs()
        {
            Login(presu, "secreto");
            Apply(presu, "r");
            object parameters = DBNull.Value;
            presu.AS_GetRecords("Usuarios", -1, out count, 0, null, ref parameters, ref owner);
            // The test expects DBNull.Value parameters to go out as an empty string, which is also
            // written back to the ref argument, and to be stored as a one-element array holding
            // it; a single value such as 5 is stored as an array holding 5.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, presu.AS_GetParams("Usuarios", ref owner));
            GetRecords(5);
            Assert.Equal(new object[] { 5 }, presu.AS_GetParams("Usuarios", ref owner));
            // DBNull.Value data is expected to arrive as one empty string, so Generic counts 1
            // element and echoes it.
            Assert.Equal(new object[] { "" }, presu.AS_DataRequest("Usuarios", DBNull.Value));
            Assert.Equal(1, presu.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void FaultsBecomeCOMExceptions()
        {
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => presu.AS_GetProviderNames()).Message);
            Login(presu, "secreto");
            Assert.Equal("Unknown provider Nadie", Assert.Throws<COMException>(() => presu.AS_GetRecords("Nadie", -1, out count, 0, "", ref owner, ref owner)).Message);
        }

        [Theory]
        [InlineData("AS_ApplyUpdates")]
        [InlineData("AS_GetRecords")]
        [InlineData("AS_DataRequest")]
        [InlineData("AS_GetProviderNames")]
        [InlineData("AS_GetParams")]
        [InlineData("AS_RowRequest")]
        [InlineData("EjecutarSQL")]
        public void LostChannelReconnectsAndLogsInAgain(string call)
        {
            Login(presu, "secreto");
            // After Restart the server knows neither presu's session nor any data, so a second
            // client logs in and writes r to recreate provider Usuarios.
            Restart();
            KSlPresu other = new KSlPresu();
            other.Set_Appserver("localhost", server.Port.ToString());
            Login(other, "otra");
            Apply(other, "r");
            other.Dispose();
            (object Expected, object Result) pair = call switch
            {
                "AS_ApplyUpdates" => (DBNull.Value, presu.AS_ApplyUpdates("Usuarios", "s", 0, out count, ref owner)),
                "AS_GetRecords" => (new object[] { "r" }, GetRecords(DBNull.Value)),
                "AS_DataRequest" => (new object[] { "r" }, presu.AS_DataRequest("Usuarios", new object[] { "r" })),
                "AS_GetProviderNames" => ("Usuarios", presu.AS_GetProviderNames()),
                "AS_GetParams" => (new object[0], presu.AS_GetParams("Usuarios", ref owner)),
                "AS_RowRequest" => ("r", presu.AS_RowRequest("Usuarios", "r", 1, ref owner)),
                _ => (0, presu.EjecutarSQL(new object[] { "r" }, out dataOut, out error)),
            };
            // Each call is expected to reconnect, log in again and succeed; AS_GetParams gives an
            // empty array because no parameters were set after the restart.
            Assert.Equal(pair.Expected, pair.Result);
        }

        [Fact]
        public void LostChannelWithoutRetryRaisesTheInactivityText()
        {
            Login(presu, "secreto");
            Restart();
            // Generic, BuscarFechaServidor and AS_Execute are expected to fail after the restart
            // instead of reconnecting.
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => presu.Generic(new object[0], out dataOut)).Message);
            Assert.EndsWith("  " + Inactivity, Assert.Throws<COMException>(() => presu.BuscarFechaServidor()).Message);
            Assert.Throws<COMException>(() => presu.AS_Execute("Usuarios", "", ref owner, ref owner));
        }

        [Fact]
        public void RefusedReLoginRaisesTheServerText()
        {
            Login(presu, "");
            Restart();
            // The first login was refused for its empty password, and the test expects the renewed
            // login to be refused too, with the server's refusal text rather than the inactivity
            // text as the message.
            Assert.Equal("The password is missing", Assert.Throws<COMException>(() => presu.AS_GetProviderNames()).Message);
        }
    }
}
