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
        /// Prepara el canal hacia net.tcp://valueA/valueB
        /// </summary>
        /// <param name="valueA">Servidor de aplicaciones y puerto (host:puerto)</param>
        /// <param name="valueB">Nombre del servicio</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = fabrica.CreateChannel();
        }
    }
}
