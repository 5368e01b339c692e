using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Clase encargada de crear el canal seguro wcf hacia el appserver
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        #region Atributos

        /// <summary>
        /// Representa el canal de salida del servicio
        /// </summary>
        public T Channel { get; private set; }

        #endregion

        #region Metodos
        /// <summary>
        /// Constructor de la clase, crea el canal con sesión hacia el appserver
        /// </summary>
        /// <param name="valueA">Dirección donde se encuentra el appserver</param>
        /// <param name="valueB">Dirección donde se encuentra el servidor, relativa a valueA; vacía si valueA es completa</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            Uri direccion = new Uri(valueA);
            if (!String.IsNullOrEmpty(valueB))
                direccion = new Uri(direccion, valueB);

            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress(direccion));
            Channel = fabrica.CreateChannel();
        }
        #endregion
    }
}
