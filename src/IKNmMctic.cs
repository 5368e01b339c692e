using System;
using System.Runtime.InteropServices;


namespace KNmMcticBD
{
    /// <summary>
    /// Interface de acceso al KNmMcticBD
    /// </summary>
    [Guid("04F70ED4-213D-4B14-A300-1B401CD283D8")]
    [ComVisible(true)]
    public interface IKNmMctic
    {
        #region Metodos
        /// <summary>
        /// Método encargado de sobrepasar el facto de seguridad y realizar un llamado al metodo ProgramLogin 
        /// </summary>
        /// <param name="direccionAppServer">Dirección donde se encuentra el appserver</param>
        /// <param name="direccionServidor">Dirección donde se encuentra el servidor</param>
        void Set_Appserver(string direccionAppServer, string direccionServidor);

        /// <summary>
        /// Método encargado de ingresar validando la cedula y la contraseña, recibe como parametro un arrelgo el cual valida
        /// la cedula y la contraseña del usuario 
        /// </summary>
        /// <param name="p_data_in">Cedula y contraseña del usuario</param>
        /// <param name="p_data_out">Retorno del procedimiento</param>
        /// <param name="p_txtError">Mensaje de error en caso de no ingresar</param>
        /// <returns>Retorna 0 si es valido y 1 si no es valido</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Método generico de prueba
        /// </summary>
        /// <param name="pDataIN">Variable de entrada</param>
        /// <param name="pDataOUT">Variable de salida</param>
        /// <returns>Retorna 0</returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Método encargado de buscar la fecha del servidor
        /// </summary>
        /// <returns>Retorna la fecha</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Método encargado de actualizar las salidas 
        /// </summary>
        /// <param name="pStCodProg">Codigo del proceso</param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// pArrPrograma has to be an object[]. The implementation casts it before the call, and any
        /// other type ends as a COMException. The array the service returns comes back in pDataOUT.
        /// Communication failures and timeouts are reported with the inactivity message, and this
        /// call never reconnects.
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// pDataIN has to be an object[]. The integer from the service is returned unchanged. Every
        /// failure reaches the caller as a COMException, and the channel is not rebuilt here, so
        /// after a broken channel this call keeps failing until another member reconnects or
        /// Set_Appserver runs again.
        /// </summary>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Método encargado de asignar la información de la empresa
        /// </summary>
        /// <param name="pDataIN">Información de la empresa</param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Método encargado de ejecutar el SQL
        /// </summary>
        /// <param name="pDataIN">Variable de entrada con la sentencia SQL</param>
        /// <param name="pDataOUT">Variable de salida</param>
        /// <param name="pStError">Variable de error en caso de que no ejecute el SQL</param>
        /// <returns>Retorna 0</returns>
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
        #endregion
    }
}
