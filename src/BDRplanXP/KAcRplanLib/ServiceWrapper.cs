using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF del contrato T hacia el servidor de aplicaciones Kactus
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal de sesion abierto sobre net.tcp
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Prepara el canal hacia net.tcp://pStServidor/pStServicio
        /// </summary>
        /// <param name="pStServidor">Servidor de aplicaciones y puerto (host:puerto)</param>
        /// <param name="pStServicio">Nombre del servicio</param>
        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio));
            // The channel opens on its first call, so a wrong address only fails then.
            Channel = fabrica.CreateChannel();
        }
    }
}
