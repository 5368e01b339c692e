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
        /// <param name="direccionAppServer">Dirección donde se encuentra el appserver</param>
        /// <param name="direccionServidor">Dirección donde se encuentra el servidor, relativa a direccionAppServer; vacía si direccionAppServer es completa</param>
        public ServiceWrapper(string direccionAppServer, string direccionServidor)
        {
            // Throws UriFormatException unless direccionAppServer is an absolute URI.
            Uri direccion = new Uri(direccionAppServer);
            if (!String.IsNullOrEmpty(direccionServidor))
                direccion = new Uri(direccion, direccionServidor);

            // CreateChannel does not connect yet. The connection opens on the first call and only
            // works if the host uses a matching NetTcpBinding.
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress(direccion));
            Channel = fabrica.CreateChannel();
        }
        #endregion
    }
}
