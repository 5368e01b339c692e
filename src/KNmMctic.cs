using System;
using System.Runtime.InteropServices;
using KNmMcticBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmMcticBD
{
    /// <summary>
    /// Clase KNmMctic con implementación de la interface IKNmMctic
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B98F7B60-310F-46CE-86D3-802850E3B375")]
    [ProgId("KNmMcticBD.KNmMctic")]
    public class KNmMctic : IKNmMctic, Midas.IAppServer, IDisposable
    {
        #region Atributos

        /// <summary>
        /// Representa el canal de salida del servicio
        /// </summary>
        private IAppServerService com;

        /// <summary>
        /// Representa los parametros de entrada originales para su uso en la re-conexion con los servicios.
        /// </summary>
        object g_data_in;

        /// <summary>
        /// Representa los parametros de salida originales para su uso en la re-conexion con los servicios.
        /// </summary>
        object g_data_out;

        /// <summary>
        /// Representa los parametros de error  originales para su uso en la re-conexion con los servicios.
        /// </summary>
        string g_Txterror;

        /// <summary>
        /// Representa la dirección de conexión del appserver para su uso en la re-conexion con los servicios.
        /// </summary>
        string g_direccionAppServer;

        /// <summary>
        /// Representa la dirección de conexión del servidor para su uso en la re-conexion con los servicios.
        /// </summary>
        string g_direccionServidor;

        /// <summary>
        /// Representa el mensaje que se muestra al superar el timeOut
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        #region Metodos
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        public KNmMctic()
        {

        }

        /// <summary>
        /// Método encargado de sobrepasar el facto de seguridad y realizar un llamado al metodo ProgramLogin
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_direccionAppServer, g_direccionServidor);

            // Replays the last login on the new channel. The contract requires a session, and a
            // fresh channel has none until ProgramLogin runs again. ProgramLogin returns 1 instead
            // of throwing on communication or timeout failures, so the result is checked here and
            // turned into a COMException. Set_Appserver and ProgramLogin must both have run before
            // this, because their stored arguments are reused.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Método que realiza la llamada en el canal seguro wcf de la conexion con el servicio name space
        /// </summary>
        /// <param name="direccionAppServer">dirección de conexión del appserver</param>
        /// <param name="direccionServidor">dirección de conexión del servidor</param>
        public void Set_Appserver(string direccionAppServer, string direccionServidor)
        {
            // Kept so that InicializaServer can rebuild the channel with the same addresses after
            // a failure.
            g_direccionAppServer = direccionAppServer;
            g_direccionServidor = direccionServidor;

            // Each call creates a new wrapper and replaces com, so later calls go through the new
            // channel.
            ServiceWrapper<IAppServerService> conexion = new ServiceWrapper<IAppServerService>(direccionAppServer, direccionServidor);
            com = conexion.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            // There is nothing to release if Set_Appserver was never called.
            if (this.com != null)
            {
                // A faulted WCF channel cannot be closed gracefully because Close would throw, so
                // it is aborted instead.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }

        #endregion

        #region Implementacion Metodos Interfaz IKNmMctic.

        /// <summary>
        /// Método encargado de aplicar actualizaciones hacia la base de datos.
        /// </summary>
        /// <param name="ProviderName">Nombre del provedor.</param>
        /// <param name="Delta">Tipo delta</param>
        /// <param name="MaxErrors">Cantidad máximo de errores.</param>
        /// <param name="ErrorCount">Cantidad de error.</param>
        /// <param name="OwnerData">Parametros packeados</param>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A COM caller receives DBNull.Value as a Null variant, while a bare null would
                // reach it as Empty.
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException exf)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // before the next one. Otherwise a fault raised by the service would trigger a
                // reconnect and a second attempt at the update.
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                // A broken channel is rebuilt and logged in again, and then the update is sent
                // once more. The retry runs outside the try, so if it also fails, its exception
                // reaches the COM caller without being wrapped.
                InicializaServer();
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (TimeoutException t)
            {
                // On a timeout the session is rebuilt for later calls, but this update is not
                // repeated. The caller gets an error with the inactivity message.
                InicializaServer();
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que obtiene registros de una consulta.
        /// </summary>
        /// <param name="ProviderName">Nombre del proovedor</param>
        /// <param name="Count">Cantidad de registros.</param>
        /// <param name="RecsOut">Cantidad de registros de salida.</param>
        /// <param name="Options">Opciones para la consulta.</param>
        /// <param name="CommandText">Instrucción SQL a ejecturar.</param>
        /// <param name="Params">Parametros de entrada.</param>
        /// <param name="OwnerData">Parametros packeados.</param>
        /// <returns> Object con el resultado de la consulta.</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes an object[]. A null command is sent as an empty string, and a
            // DBNull parameter becomes a one-element array holding an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] l_params;
            if ((Params is object[]) && (!(Params is DBNull)))
            {
                l_params = (object[])Params;
            }
            else
            {
                // A single value that is not an array gets wrapped, so Params = 5 is sent as { 5
                // }.
                l_params = new object[1];
                l_params[0] = Params;
            }

            object result;
            try
            {
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_params, ref OwnerData);
                // The parameters the service returns are dropped, and on every successful path the
                // caller's Params comes back as an empty string.
                Params = "";
                return result;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // A timeout here reconnects and repeats the query. The other members fail or only
                // rebuild the session on a timeout.
                InicializaServer();
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que crea una solicitud de datos.
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Data">Paramétros.</param>
        /// <returns>Datos de la solicitud</returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] l_data;

            // Data must be DBNull or an object[]. This cast is outside the try, so any other type
            // surfaces as an InvalidCastException instead of going through the handlers below. A
            // null Data is passed on as null.
            if (!(Data is DBNull))
            {
                l_data = (object[])Data;
            }
            else
            {
                // A DBNull input is sent as a one-element array holding an empty string.
                l_data = new object[1];
                l_data[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, l_data);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, l_data);
            }
            catch (TimeoutException te)
            {
                // A timeout fails the call without rebuilding the channel.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que obtiene los nombres de los proovedores disponibles.
        /// </summary>
        /// <returns>Object con la información</returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, and a failure on the retry is not wrapped. Timeouts
                // are not retried.
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que obtiene los parámetros de entrada.
        /// </summary>
        /// <param name="ProviderName">Nombre del proovedor.</param>
        /// <param name="OwnerData">Parámetro packeado</param>
        /// <returns>Object con la información.</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que obtiene un registro.
        /// </summary>
        /// <param name="ProviderName">Nombre del proovedor</param>
        /// <param name="Row">Fila</param>
        /// <param name="RequestType">Tipo de petición</param>
        /// <param name="OwnerData">Parámetros packeados</param>
        /// <returns>Object con el registro de salida solicitado.</returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método para actualizar una instruccion por medio de SQL
        /// </summary>
        /// <param name="ProviderName">Nombre del Proovedor</param>
        /// <param name="CommandText">Instruccion SQL</param>
        /// <param name="Params">Parametros</param>
        /// <param name="OwnerData">Parametros packeados</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                // This member never reconnects, so a broken channel fails the call with the
                // communication error's own message.
                throw new COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que obtiene un mensaje de estado al ingresar
        /// </summary>
        /// <param name="p_data_in">Estado de entrada</param>
        /// <param name="p_data_out">Estado de salida</param>
        /// <param name="p_txtError">Mensaje de error</param>
        /// <returns>Valor entero de la consulta.</returns>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {

                // Stored before the call, so even a failed login leaves the arguments that
                // InicializaServer will replay.
                g_data_in = p_data_in;
                object[] output;
                // p_data_in must be an object[]. Any other type fails the cast and ends in the
                // general handler as a COMException.
                int result = this.com.ProgramLogin((object[])p_data_in, out output, out p_txtError);
                p_data_out = output;
                return result;
            }
            catch (FaultException exf) { throw new COMException(exf.Message); }
            catch (CommunicationException e)
            {
                // Communication and timeout failures are reported through the return code instead
                // of an exception, and p_data_out then holds a boxed 0 rather than an array. This
                // method never reconnects, so InicializaServer can call it without looping.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 1;
            }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        /// <summary>
        /// Método generico de prueba
        /// </summary>
        /// <param name="pDataIN">Datos de entrada</param>
        /// <param name="pDataOUT">Datos de salida</param>
        /// <returns>Valor entero de la consulta</returns>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] pData;

            // A DBNull input is sent as a one-element array holding an empty string. Any non-array
            // input fails the cast before the try and is not wrapped.
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (object[])pDataIN;
            }
            try
            {
                object[] output;
                int result = this.com.Generic(pData, out output);
                pDataOUT = output;
                return result;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure here uses the inactivity text, and the channel is not
                // rebuilt.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Método que retorna la fecha del servidor
        /// </summary>
        /// <returns>Objeto tipo DateTime con la fecha del servidor</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // This member never reconnects, so communication failures and timeouts both report
                // the inactivity message.
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Método que actualiza las salidas del servidor
        /// </summary>
        /// <param name="pStCodProg">Nombre del programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] output;
                // pArrPrograma must be an object[]. A failed cast ends as a COMException from the
                // general handler.
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out output);
                pDataOUT = output;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Método que inserta en una tabla general de sesiones y en el xml general de los programas la empresa del usuario que ingreso al programa
        /// </summary>
        /// <param name="pDataIN">Información XML</param>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. This member has no reconnect path.
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Método para ejecutar instrucciones SQL
        /// </summary>
        /// <param name="pDataIN">String con la entrada</param>
        /// <param name="pDataOUT">Object con la salida.</param>
        /// <param name="pStError">String con el error.</param>
        /// <returns>Valor entero de la consulta.</returns>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] output;
                int result = this.com.EjecutarSQL((object[])pDataIN, out output, out pStError);
                pDataOUT = output;
                return result;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, the statement is sent again. A second failure reaches the
                // caller without being wrapped.
                InicializaServer();
                object[] output;
                int result = this.com.EjecutarSQL((object[])pDataIN, out output, out pStError);
                pDataOUT = output;
                return result;
            }
            catch (TimeoutException t)
            {
                // The session is rebuilt for later calls, but the statement is not run again after
                // a timeout.
                InicializaServer();
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
    }
}
