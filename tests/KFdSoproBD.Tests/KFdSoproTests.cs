/*
 * Exercises KFdSopro end to end over net.tcp. Each test instance opens a Servidor host on a free
 * loopback port, points the client at it, and routes the process console into a Consola, so every
 * line the server logs per call can be inspected. Tests log in through Login, make calls, and
 * assert both the values the client hands back and the logged text, counted with Veces. Reiniciar
 * replaces the host on the same port to drop the client's session, and Consola's Clave/Al trigger
 * aborts a call's channel while it runs; together they drive the reconnection tests. Dispose
 * restores the console and tears both ends down.
 */
namespace KFdSoproBD.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Each test runs KFdSopro the way the host does (Set_Appserver, ProgramLogin, the call) against the
    /// stand-in application server, started here on a free loopback port. What the stand-in prints is
    /// captured, so a test can see what reached it.
    /// </summary>
    public class KFdSoproTests : IDisposable
    {
        /// <summary>
        /// Chosen once per instance and reused by Reiniciar, so a restarted host listens where the
        /// client already points.
        /// </summary>
        readonly int puerto;
        ServiceHost host;
        /// <summary>
        /// The writer in place before the redirect. Dispose puts it back because Console.SetOut
        /// affects the whole process.
        /// </summary>
        readonly TextWriter consola = Console.Out;
        /// <summary>
        /// Receives every line Servidor prints once the constructor routes Console.Out to it; tests
        /// read it with ToString or Veces.
        /// </summary>
        readonly Consola servidor = new Consola();
        readonly KFdSopro sopro = new KFdSopro();
        object loginOut;
        string loginError;

        /// <summary>Captures what the stand-in prints; Al runs once, on the server's thread, when a line holds Clave.</summary>
        class Consola : StringWriter
        {
            public string Clave;
            public Action Al;

            public override void WriteLine(string linea)
            {
                // The line is stored before Al runs, so it is in the capture even when Al aborts
                // the call.
                base.WriteLine(linea);
                if (Clave != null && linea.Contains(Clave))
                {
                    // Clave is cleared before Al runs, so the trigger fires once per arming; a
                    // test re-arms it by assigning a new Clave.
                    Clave = null;
                    Al();
                }
            }
        }

        public KFdSoproTests()
        {
            // Binding to port 0 lets the system pick a free port; stopping the listener releases
            // it for the ServiceHost.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // The redirect comes before the host starts, so all server lines land in the capture.
            Console.SetOut(servidor);
            host = Servidor.Iniciar(puerto);
            // No login here. Tests that need a session call Login themselves, and the fault test
            // relies on there being none.
            sopro.Set_Appserver("127.0.0.1", puerto.ToString());
        }

        public void Dispose()
        {
            Console.SetOut(consola);
            // Errors from disposing the client are ignored, so the host below is still aborted
            // after tests that disposed the client or broke its channel.
            try { sopro.Dispose(); } catch (Exception) { }
            // Abort, unlike Close, does not wait for open sessions to end gracefully.
            host.Abort();
        }

        int Login(string usuario)
        {
            return sopro.ProgramLogin(new object[] { usuario }, out loginOut, out loginError);
        }

        int Veces(string llamada)
        {
            // Counts occurrences by splitting on the text: a capture holding the call twice splits
            // into three pieces, giving 2.
            return servidor.ToString().Split(new[] { llamada }, StringSplitOptions.None).Length - 1;
        }

        void Reiniciar()
        {
            // The new host starts with no logged-in user, so a call on the old channel only
            // succeeds if the client reconnects and logs in again.
            host.Close();
            host = Servidor.Iniciar(puerto);
        }

        [Fact]
        public void SetAppserver_ConectaAlHostYPuertoDados()
        {
            Assert.Equal(0, Login("ana"));
            Assert.Equal("", loginError);
            // Texto renders the login input array with braces and quotes, which is the form this
            // looks for.
            Assert.Contains("ProgramLogin({\"ana\"})", servidor.ToString());
        }

        [Fact]
        public void ProgramLogin_DevuelveCodigoSalidaYError()
        {
            Assert.Equal(0, Login("ana"));
            // Servidor echoes the input as pDataOUT, so the output equals the sent array.
            Assert.Equal(new object[] { "ana" }, (object[])loginOut);
            Assert.Equal(1, Login(""));
            Assert.Equal("Login rechazado: falta el usuario", loginError);
        }

        [Fact]
        public void AS_GetRecords_DevuelveRegistrosYVaciaParams()
        {
            Login("ana");
            int recsOut;
            object parametros = new object[] { "a", 7 };
            object ownerData = "od";
            object registros = sopro.AS_GetRecords("Clientes", 5, out recsOut, 0, "SELECT 1", ref parametros, ref ownerData);
            // Servidor returns Texto of {CommandText, Params} and sets RecsOut to Count. It does
            // not touch Params, so the empty parametros expected below is set on the client side.
            Assert.Equal("{\"SELECT 1\",{\"a\",7}}", registros);
            Assert.Equal(5, recsOut);
            Assert.Equal("Clientes:od", ownerData);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveResultadoErrorCountYOwnerData()
        {
            Login("ana");
            int errorCount;
            object ownerData = "od";
            Assert.Equal("delta", sopro.AS_ApplyUpdates("Clientes", "delta", 3, out errorCount, ref ownerData));
            Assert.Equal(3, errorCount);
            Assert.Equal("Clientes:od", ownerData);
        }

        [Fact]
        public void PeticionesAlProveedor_DevuelvenResultadosYOwnerData()
        {
            Login("ana");
            // Servidor answers with the logged-in user.
            Assert.Equal("ana", sopro.AS_GetProviderNames());
            object ownerData = "od";
            Assert.Equal("Clientes", sopro.AS_GetParams("Clientes", ref ownerData));
            Assert.Equal("Clientes:od", ownerData);
            Assert.Equal("{\"x\"}", sopro.AS_DataRequest("Clientes", new object[] { "x" }));
            Assert.Equal("{\"fila\",2}", sopro.AS_RowRequest("Pedidos", "fila", 2, ref ownerData));
            // OwnerData accumulates across calls. AS_GetParams made it "Clientes:od", and
            // AS_RowRequest prefixes its own provider, giving "Pedidos:Clientes:od".
            Assert.Equal("Pedidos:Clientes:od", ownerData);
        }

        [Fact]
        public void AS_Execute_DevuelveParamsYOwnerData()
        {
            Login("ana");
            object parametros = "p";
            object ownerData = "od";
            sopro.AS_Execute("Clientes", "BORRAR", ref parametros, ref ownerData);
            // Servidor replaces Params with Texto of {CommandText, Params}, and that value comes
            // back through the ref argument.
            Assert.Equal("{\"BORRAR\",\"p\"}", parametros);
            Assert.Equal("Clientes:od", ownerData);
        }

        [Fact]
        public void Generic_DevuelveCodigoYSalida()
        {
            Login("ana");
            object salida;
            Assert.Equal(2, sopro.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            Login("ana");
            // Both ends read the clock of the same machine; the 30-second margin absorbs the time
            // the call takes.
            Assert.InRange(sopro.BuscarFechaServidor(), DateTime.Now.AddSeconds(-30), DateTime.Now.AddSeconds(30));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Login("ana");
            sopro.ActualizarSalidas("PRG01");
            // No AsignaEmpresa ran in this session, so the company part of the prefix is empty:
            // "[ana/]".
            Assert.Contains("[ana/] ActualizarSalidas(\"PRG01\")", servidor.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveElArreglo()
        {
            Login("ana");
            object salida;
            sopro.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out salida);
            Assert.Equal(new object[] { "A/ana/P1 -x", "A/ana/P2 -x" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveElCodigoDelServidor()
        {
            Login("ana");
            Assert.Equal(3, sopro.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaALaSesion()
        {
            Login("ana");
            sopro.AsignaEmpresa(new object[] { "E01" });
            sopro.ActualizarSalidas("PRG01");
            // AsignaEmpresa stores Texto of its input, so later lines in the same session carry
            // {"E01"} in their prefix.
            Assert.Contains("[ana/{\"E01\"}] ActualizarSalidas(\"PRG01\")", servidor.ToString());
        }

        [Fact]
        public void EjecutarSQL_DevuelveCodigoSalidaYError()
        {
            Login("ana");
            object salida;
            string error;
            // Goes through SinBaseDeDatos, which returns the input length as the code (1 here),
            // echoes the input and puts its Texto into the error.
            Assert.Equal(1, sopro.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
            Assert.Equal("Sin base de datos; recibido {\"SELECT 1\"}", error);
        }

        [Fact]
        public void Localiza_DevuelveCodigoSalidaYError()
        {
            Login("ana");
            object salida;
            string error;
            Assert.Equal(2, sopro.Localiza(new object[] { "K", 9 }, out salida, out error));
            Assert.Equal(new object[] { "K", 9 }, (object[])salida);
            Assert.Equal("Sin base de datos; recibido {\"K\",9}", error);
        }

        [Fact]
        public void Reconexion_ReintentaEnUnaSesionNuevaConElMismoLogin()
        {
            Login("ana");
            // The restart drops the session. The call is still expected to succeed, and two logged
            // logins show ProgramLogin was sent again with the first login's input. The scalar "p"
            // reaches the server as {"p"}.
            Reiniciar();
            int recsOut;
            object parametros = "p";
            object ownerData = "od";
            Assert.Equal("{\"Q\",{\"p\"}}", sopro.AS_GetRecords("Clientes", 1, out recsOut, 0, "Q", ref parametros, ref ownerData));
            Assert.Equal(2, Veces("ProgramLogin({\"ana\"})"));
        }

        [Fact]
        public void Reconexion_TiempoAgotadoNoReenviaElLoteNiElSQL()
        {
            // The server drops the session once it has applied the call, so the reply never comes (a TimeoutException under Mono).
            Login("ana");
            // Al is set before Clave arms the trigger, because WriteLine calls Al as soon as a
            // line matches. Al runs inside the server operation, where OperationContext.Current
            // belongs to that call.
            servidor.Al = () => OperationContext.Current.Channel.Abort();
            servidor.Clave = "AS_ApplyUpdates(";
            int errorCount;
            object ownerData = "od";
            COMException ex = Assert.Throws<COMException>(() => sopro.AS_ApplyUpdates("Clientes", "delta", 3, out errorCount, ref ownerData));
            Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            servidor.Clave = "EjecutarSQL(";
            object salida;
            string error;
            ex = Assert.Throws<COMException>(() => sopro.EjecutarSQL(new object[] { "UPDATE T" }, out salida, out error));
            Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            // Each dropped call reached the server once and was not resent. ProgramLogin ran three
            // times: the test's own login plus one per dropped call.
            Assert.Equal(1, Veces("AS_ApplyUpdates("));
            Assert.Equal(1, Veces("EjecutarSQL({\"UPDATE T\"})"));
            Assert.Equal(3, Veces("ProgramLogin({\"ana\"})"));
            Assert.Equal(1, sopro.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
        }

        [Fact]
        public void Reconexion_LoginRechazadoLanzaCOMExceptionConSuTexto()
        {
            // The empty user is rejected. After the restart, the reconnect's login is expected to
            // be rejected again, with its error text becoming the exception message.
            Assert.Equal(1, Login(""));
            Reiniciar();
            int recsOut;
            object parametros = "p";
            object ownerData = "od";
            COMException ex = Assert.Throws<COMException>(() => sopro.AS_GetRecords("Clientes", 1, out recsOut, 0, "Q", ref parametros, ref ownerData));
            Assert.Equal("Login rechazado: falta el usuario", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login("ana");
            sopro.Dispose();
            Assert.Throws<COMException>(() => sopro.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServicio_LlegaComoCOMExceptionConSuTexto()
        {
            // Without a login, Servidor's Sesion raises a FaultException; the expected message is
            // its text unchanged.
            COMException ex = Assert.Throws<COMException>(() => sopro.BuscarFechaServidor());
            Assert.Equal("Sesion sin login: ejecute ProgramLogin antes de BuscarFechaServidor", ex.Message);
        }

        [Fact]
        public void SinReconexion_AS_ExecuteYMiembrosQueNoReconectan()
        {
            Login("ana");
            Reiniciar();
            object parametros = "p";
            object ownerData = "od";
            // Unlike AS_GetRecords, AS_Execute is expected to throw after a restart instead of
            // reconnecting.
            Assert.Throws<COMException>(() => sopro.AS_Execute("Clientes", "Q", ref parametros, ref ownerData));

            // A fresh Set_Appserver and login give a working session again before the host is
            // closed for good.
            sopro.Set_Appserver("127.0.0.1", puerto.ToString());
            Login("ana");
            host.Close();
            COMException ex = Assert.Throws<COMException>(() => sopro.BuscarFechaServidor());
            // Contains checks only the inactivity text, leaving what comes before it unpinned.
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void ProgramLogin_ServidorDetenidoDevuelveCeroConElError()
        {
            Login("ana");
            host.Close();
            // With the host closed, the login is expected to return 0, not 1, with output 0 and a
            // non-empty error. The code alone therefore does not show that the login failed.
            Assert.Equal(0, Login("ana"));
            Assert.Equal(0, loginOut);
            Assert.NotEmpty(loginError);
        }

        [Fact]
        public void Entrada_AS_GetRecordsEnviaDBNullYEscalarComoArreglo()
        {
            Login("ana");
            int recsOut;
            object parametros = DBNull.Value;
            object ownerData = "od";
            // A null CommandText arrives as "" and DBNull params as {""}; a scalar such as 42
            // arrives wrapped as {42}. In both cases parametros comes back as "".
            Assert.Equal("{\"\",{\"\"}}", sopro.AS_GetRecords("Clientes", 1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal("", parametros);
            parametros = 42;
            Assert.Equal("{\"Q\",{42}}", sopro.AS_GetRecords("Clientes", 1, out recsOut, 0, "Q", ref parametros, ref ownerData));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void Entrada_DBNullYResultadoNulo()
        {
            Login("ana");
            object salida;
            sopro.Generic(DBNull.Value, out salida);
            Assert.Equal(new object[] { "" }, (object[])salida);
            Assert.Equal("{\"\"}", sopro.AS_DataRequest("Clientes", DBNull.Value));
            int errorCount;
            object ownerData = "od";
            // Servidor echoes whatever Delta it received. With a null Delta, the call is expected
            // to give DBNull.Value.
            Assert.Equal(DBNull.Value, sopro.AS_ApplyUpdates("Clientes", null, 0, out errorCount, ref ownerData));
        }
    }
}
