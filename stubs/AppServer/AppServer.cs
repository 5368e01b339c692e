// Sustituto del servicio WCF Kactus AppServer, que no se tiene aquí: implementa el contrato
// KNmMcticBD.ServiceReference.IAppServerService sobre una base SQLite en memoria, para que
// KNmMctic pueda conectarse, ingresar y ejecutar cada llamado.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KNmMcticBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Servicio AppServer, una instancia por sesión. Mono solo envía el mensaje de una
    /// FaultException al cliente con IncludeExceptionDetailInFaults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        #region Atributos

        /// <summary>
        /// Base de datos en memoria compartida por todas las sesiones
        /// </summary>
        static readonly SqliteConnection conexion = CrearBase();

        /// <summary>
        /// Usuarios válidos: cédula y clave
        /// </summary>
        static readonly Dictionary<string, string> usuarios = new Dictionary<string, string>();

        /// <summary>
        /// Cédula del usuario que ingresó en esta sesión
        /// </summary>
        string cedula;

        #endregion

        #region Metodos

        /// <summary>
        /// Inicia el servicio en la dirección dada y atiende hasta Enter o fin de la entrada
        /// </summary>
        /// <param name="args">Dirección y usuarios cedula:clave</param>
        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args[0], args.Skip(1).ToArray());
            Console.WriteLine("AppServer en " + args[0]);
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Abre el servicio en la dirección dada con los usuarios dados
        /// </summary>
        /// <param name="direccion">Dirección net.tcp del servicio</param>
        /// <param name="pUsuarios">Usuarios cedula:clave</param>
        /// <returns>El host abierto</returns>
        public static ServiceHost Abrir(string direccion, params string[] pUsuarios)
        {
            lock (conexion)
            {
                foreach (string usuario in pUsuarios)
                {
                    string[] partes = usuario.Split(new[] { ':' }, 2);
                    usuarios[partes[0]] = partes[1];
                }
            }
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(), direccion);
            // Mono atiende por omisión 10 sesiones a la vez, y el cliente que sigue espera sin fin
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = int.MaxValue });
            host.Open();
            return host;
        }

        /// <summary>
        /// Crea la base en memoria con sus tablas
        /// </summary>
        static SqliteConnection CrearBase()
        {
            SqliteConnection nueva = new SqliteConnection("Data Source=:memory:");
            nueva.Open();
            using (SqliteCommand comando = new SqliteCommand("create table programas(codigo, ruta); create table sesiones(cedula, empresa, programa, salida); create table rmt(cedula, dato)", nueva))
                comando.ExecuteNonQuery();
            return nueva;
        }

        /// <summary>
        /// Exige que la sesión haya ingresado
        /// </summary>
        void Validar()
        {
            if (cedula == null)
                throw new FaultException("Debe ingresar primero");
        }

        /// <summary>
        /// Crea un comando sobre la base con los valores como sus parámetros ?
        /// </summary>
        static SqliteCommand Comando(string sql, params object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, conexion);
            foreach (object valor in valores ?? new object[0])
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            return comando;
        }

        /// <summary>
        /// Ejecuta una sentencia y devuelve las filas afectadas
        /// </summary>
        static int Ejecutar(string sql, params object[] valores)
        {
            lock (conexion)
                using (SqliteCommand comando = Comando(sql, valores))
                    return comando.ExecuteNonQuery();
        }

        /// <summary>
        /// Ejecuta una consulta y devuelve sus filas en una tabla
        /// </summary>
        static DataTable Consultar(string nombre, string sql, params object[] valores)
        {
            DataTable tabla = new DataTable(String.IsNullOrEmpty(nombre) ? "tabla" : nombre);
            lock (conexion)
                using (SqliteCommand comando = Comando(sql, valores))
                using (IDataReader lector = comando.ExecuteReader())
                    tabla.Load(lector);
            return tabla;
        }

        /// <summary>
        /// Devuelve la tabla como XML con su esquema
        /// </summary>
        static string Xml(DataTable tabla)
        {
            StringWriter escritor = new StringWriter();
            tabla.WriteXml(escritor, XmlWriteMode.WriteSchema);
            return escritor.ToString();
        }

        /// <summary>
        /// Convierte un valor leído de SQLite: DBNull sale como null
        /// </summary>
        static object Valor(object valor)
        {
            return valor is DBNull ? null : valor;
        }

        #endregion

        #region Implementacion Metodos Interfaz IAppServerService.

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            string usuario = Convert.ToString(pDataIN[0]);
            lock (conexion)
                if (usuarios.TryGetValue(usuario, out clave) && clave == Convert.ToString(pDataIN[1]))
                {
                    cedula = usuario;
                    pDataOUT = new object[] { cedula };
                    pStError = "";
                    return 0;
                }
            pDataOUT = new object[0];
            pStError = "Cédula o contraseña no válida";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            Ejecutar("insert into sesiones(cedula, empresa) values(?, ?)", cedula, pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Ejecutar("update sesiones set programa = ?, salida = ? where cedula = ?", pStCodProg, DateTime.Now, cedula);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                DataTable programa = Consultar(null, "select ruta from programas where codigo = ?", pArrPrograma[i]);
                pDataOUT[i] = programa.Rows.Count == 0 ? "" : programa.Rows[0][0] + " " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            foreach (object dato in pDataIN)
                Ejecutar("insert into rmt(cedula, dato) values(?, ?)", cedula, dato);
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            object[] valores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, valores, 0, valores.Length);
            pStError = "";
            try
            {
                List<object> filas = new List<object>();
                lock (conexion)
                    using (SqliteCommand comando = Comando(Convert.ToString(pDataIN[0]), valores))
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                                fila[i] = Valor(lector.GetValue(i));
                            filas.Add(fila);
                        }
                        if (lector.FieldCount == 0)
                            filas.Add(lector.RecordsAffected);
                    }
                pDataOUT = filas.ToArray();
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return Xml(Consultar("proveedores", "select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            DataTable tabla = Consultar(ProviderName, String.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params);
            while (Count >= 0 && tabla.Rows.Count > Count)
                tabla.Rows.RemoveAt(Count);
            RecsOut = tabla.Rows.Count;
            return Xml(tabla);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            return Xml(Consultar(ProviderName, "select * from " + ProviderName + " where rowid = ?", Row));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return Xml(Consultar(ProviderName, "pragma table_info(" + ProviderName + ")"));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            string filtro = Data == null || Data.Length == 0 ? "" : Convert.ToString(Data[0]);
            return Xml(Consultar(ProviderName, "select * from " + ProviderName + (filtro == "" ? "" : " where " + filtro)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader(Convert.ToString(Delta)));
            IEnumerable<DataColumn> columnas = delta.Columns.Cast<DataColumn>();
            string insert = "insert into " + ProviderName + "(" + String.Join(", ", columnas.Select(c => c.ColumnName)) + ") values(" + String.Join(", ", columnas.Select(c => "?")) + ")";
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Ejecutar(insert, fila.ItemArray);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                    if (MaxErrors != -1 && errores.Count > MaxErrors)
                        break;
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : String.Join(Environment.NewLine, errores);
        }

        #endregion
    }
}
