/*
 * Runs the KNmMctic client against the in-memory AppServer over net.tcp on loopback. xUnit builds
 * a new KNmMcticTests for every test, so each test gets its own AppServerFixture on a free port,
 * and Dispose closes that port afterwards. Tests log in through Ingresar, seed and read tables
 * through Filas, and parse the XML returned by the AS_ calls with Tabla. The server's SQLite base
 * is static, so it outlives each fixture, and each test works on its own tables or rows. Acortar
 * and the Lenta query make a call time out on the client while the server still finishes it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using AppServer;
using Xunit;

namespace KNmMcticBD.Tests
{
    /// <summary>
    /// Abre el AppServer sustituto en loopback, uno por prueba: Mono deja de aceptar
    /// conexiones en un puerto después de que una sesión se corta sin cerrarse
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public readonly string Direccion;
        public ServiceHost Host;

        public AppServerFixture()
        {
            // Binding port 0 makes the system choose a free port, which is read back and released
            // before the service opens there.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Direccion = "net.tcp://localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port + "/AppServer";
            libre.Stop();
            // Abrir keeps users in a static dictionary that it never clears, so 1010 stays valid
            // after Reiniciar, which passes no users.
            Host = AppServerService.Abrir(Direccion, "1010:clave");
        }

        /// <summary>
        /// Corta todas las sesiones abiertas y vuelve a abrir el servicio
        /// </summary>
        public void Reiniciar()
        {
            // Listeners are closed before Abort, so Abort does not stop the port itself; Abort
            // then cuts the open sessions, and a new host opens on the same address.
            Dispose();
            Host.Abort();
            Host = AppServerService.Abrir(Direccion);
        }

        /// <summary>
        /// Cierra el puerto y deja las sesiones: Mono termina el proceso si detiene el puerto
        /// dentro de Abort cuando llega una conexión, o si corta una sesión que espera un mensaje
        /// </summary>
        public void Dispose()
        {
            foreach (ChannelDispatcher despachador in Host.ChannelDispatchers)
                despachador.Listener.Close();
        }
    }

    public class KNmMcticTests : IDisposable
    {
        readonly AppServerFixture servidor = new AppServerFixture();

        public void Dispose()
        {
            servidor.Dispose();
        }

        /// <summary>
        /// Conecta e ingresa como lo hace el cliente Delphi
        /// </summary>
        KNmMctic Ingresar()
        {
            KNmMctic cliente = new KNmMctic();
            cliente.Set_Appserver(servidor.Direccion, "");
            object salida;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "1010", "clave" }, out salida, out error));
            return cliente;
        }

        /// <summary>
        /// The first value is the statement and the rest are its ? parameters, since the server
        /// copies pDataIN from index 1 on; a failing statement fails the test.
        /// </summary>
        static object[] Filas(KNmMctic cliente, params object[] sql)
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(sql, out salida, out error));
            return (object[])salida;
        }

        /// <summary>
        /// Consulta que tarda más que el tiempo de espera que deja Acortar
        /// </summary>
        const string Lenta = "(with recursive c(x) as (select 1 union all select x + 1 from c where x < 6000000) select count(*) from c)";

        /// <summary>
        /// Deja al canal del cliente un cuarto de segundo de espera por llamado
        /// </summary>
        static void Acortar(KNmMctic cliente)
        {
            ((IContextChannel)typeof(KNmMctic).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(0.25);
        }

        static DataTable Tabla(object xml)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)xml));
            return tabla;
        }

        [Fact]
        public void ProgramLogin_ValidaClaveConDireccionCompletaORelativa()
        {
            KNmMctic cliente = new KNmMctic();
            cliente.Set_Appserver(servidor.Direccion, "");
            object salida;
            string error;
            // A wrong password gives 1 and the server's message, not an exception.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "1010", "otra" }, out salida, out error));
            Assert.Equal("Cédula o contraseña no válida", error);

            cliente.Set_Appserver(servidor.Direccion.Replace("AppServer", ""), "AppServer");
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "1010", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "1010" }, (object[])salida);

            // The user still exists after the restart, so the failure expected here comes from the
            // cut session, not from the credentials.
            servidor.Reiniciar();
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "1010", "clave" }, out salida, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void LlamadoSinIngresar_LanzaCOMExceptionConElMensajeDelServidor()
        {
            KNmMctic cliente = new KNmMctic();
            cliente.Set_Appserver(servidor.Direccion, "");
            object salida;
            // The server's FaultException from Validar is expected to reach the caller as a
            // COMException with the same message.
            COMException ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out salida));
            Assert.Equal("Debe ingresar primero", ex.Message);
        }

        [Fact]
        public void Generic_DevuelveLaEntradaYDBNullComoVacio()
        {
            KNmMctic cliente = Ingresar();
            object salida;
            Assert.Equal(0, cliente.Generic(new object[] { "a", 2 }, out salida));
            Assert.Equal(new object[] { "a", 2 }, (object[])salida);
            // A DBNull argument is expected back as one empty string.
            Assert.Equal(0, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaActual()
        {
            // Server and test run on the same machine, so one minute either way covers the call's
            // delay.
            Assert.InRange(Ingresar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresaYActualizarSalidas_QuedanEnSesiones()
        {
            KNmMctic cliente = Ingresar();
            cliente.AsignaEmpresa(new object[] { "EMP1" });
            cliente.ActualizarSalidas("NM001");
            // ActualizarSalidas updates every session row of the cédula, including the one
            // AsignaEmpresa inserted; SQLite returns the is not null test as the integer 1L.
            object[] filas = Filas(cliente, "select programa, salida is not null from sesiones where cedula = ? and empresa = ?", "1010", "EMP1");
            Assert.Equal(new object[] { "NM001", 1L }, (object[])Assert.Single(filas));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutaConParametros()
        {
            KNmMctic cliente = Ingresar();
            Filas(cliente, "insert into programas values(?, ?)", "NM1", "/kactus/nm1.exe");
            object salida;
            // NM1 gives its route, a space and the parameters; NADA has no row and gives an empty
            // string, keeping one output per input.
            cliente.BuscarPathProgramaArreglo(new object[] { "NM1", "NADA" }, "-p", "U", "1010", out salida);
            Assert.Equal(new object[] { "/kactus/nm1.exe -p", "" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_GuardaCadaValor()
        {
            KNmMctic cliente = Ingresar();
            Assert.Equal(0, cliente.GenerarRMT(new object[] { "r1", "r2" }));
            // Ordering by rowid keeps the insertion order, with one row per value.
            object[] filas = Filas(cliente, "select dato from rmt where cedula = ? order by rowid", "1010");
            Assert.Equal(new object[] { new object[] { "r1" }, new object[] { "r2" } }, filas);
        }

        [Fact]
        public void EjecutarSQL_ConsultaConParametroYErrorDeSQL()
        {
            KNmMctic cliente = Ingresar();
            Filas(cliente, "create table sql_prueba(id, nombre)");
            // A statement without result columns yields its affected count, here 2.
            Assert.Equal(new object[] { 2 }, Filas(cliente, "insert into sql_prueba values(1, 'a'), (2, null)"));
            // The integer comes back as a long, and the SQL null as null because the server maps
            // DBNull to null.
            Assert.Equal(new object[] { new object[] { 2L, null } }, Filas(cliente, "select * from sql_prueba where id = ?", 2));

            object salida;
            string error;
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select * from no_existe" }, out salida, out error));
            Assert.Contains("no_existe", error);

            Acortar(cliente);
            // After a quarter second the client throws, but the server still completes the insert,
            // as the count of 1 below shows.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "insert into sql_prueba values(3, " + Lenta + ")" }, out salida, out error));
            Assert.Equal(new object[] { new object[] { 1L } }, Filas(cliente, "select count(*) from sql_prueba where id = 3"));
        }

        [Fact]
        public void IAppServer_CadaLlamadoAS()
        {
            KNmMctic cliente = Ingresar();
            Midas.IAppServer appServer = cliente;
            Filas(cliente, "create table clientes(id, nombre)");
            Filas(cliente, "insert into clientes values(1, 'a'), (2, 'b'), (3, 'c')");
            object parametros = DBNull.Value, owner = null;
            int registros, errores;

            Assert.Contains("clientes", Tabla(appServer.AS_GetProviderNames()).Select().Select(f => f[0]));
            // Count 2 trims the three rows to two on the server, and RecsOut reports the rows
            // left.
            DataTable tabla = Tabla(appServer.AS_GetRecords("clientes", 2, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(2, registros);
            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal("", parametros);
            // The table is new, so rowid 2 is the second inserted row, b.
            Assert.Equal("b", Tabla(appServer.AS_RowRequest("clientes", 2, 0, ref owner)).Rows[0]["nombre"]);
            Assert.Equal(2, Tabla(appServer.AS_GetParams("clientes", ref owner)).Rows.Count);
            Assert.Equal(2, Tabla(appServer.AS_DataRequest("clientes", new object[] { "id > 1" })).Rows.Count);

            parametros = 3;
            // A value that is not an array is wrapped as the single parameter, so this deletes id
            // 3.
            appServer.AS_Execute("clientes", "delete from clientes where id = ?", ref parametros, ref owner);
            // The table from AS_GetRecords keeps its columns, so one added row serialized with its
            // schema becomes an insert of (4, 'd').
            tabla.Clear();
            tabla.Rows.Add(4L, "d");
            StringWriter delta = new StringWriter();
            tabla.WriteXml(delta, XmlWriteMode.WriteSchema);
            // With no errors the server returns null, which is expected here as DBNull; -1 sets no
            // error limit.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("clientes", delta.ToString(), -1, out errores, ref owner));
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L }, new object[] { 4L } }, Filas(cliente, "select id from clientes order by id"));

            // The trigger slows the next insert until the client times out, yet id 4 is inserted
            // again, because no key prevents duplicates.
            Filas(cliente, "create trigger clientes_lento after insert on clientes begin select " + Lenta + "; end");
            Acortar(cliente);
            Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("clientes", delta.ToString(), -1, out errores, ref owner));
            Assert.Equal(new object[] { new object[] { 2L } }, Filas(cliente, "select count(*) from clientes where id = 4"));
        }

        [Fact]
        public void SesionPerdida_SeReconectaYRepiteElLlamado()
        {
            KNmMctic cliente = Ingresar();
            object parametros = DBNull.Value, owner = null;
            int registros;
            servidor.Reiniciar();
            // Each call after a restart is expected to succeed without a new login from the test.
            cliente.AS_GetRecords("programas", -1, out registros, 0, "", ref parametros, ref owner);
            servidor.Reiniciar();
            // An empty provider with a CommandText runs that text, giving one row.
            Assert.Equal(1, Tabla(cliente.AS_GetRecords("", -1, out registros, 0, "select 1", ref parametros, ref owner)).Rows.Count);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmMctic cliente = Ingresar();
            cliente.Dispose();
            // After Dispose, any call is expected to throw a COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
