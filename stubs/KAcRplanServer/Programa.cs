// Stand-in: ocupa el lugar del servidor de aplicaciones Kactus. Aloja el contrato
// IKAcRplanWCF con el ServiceHost de Mono sobre net.tcp, con una base SQLite en memoria.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KAcRplanBD.ServiceReference;

namespace KAcRplanServer
{
    /// <summary>
    /// Serializador que agrega object[] a los tipos conocidos de cada operación:
    /// el despachador de Mono no copia los ServiceKnownType de las operaciones síncronas
    /// </summary>
    class SerializadorArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes);
            tipos.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, tipos);
        }
    }

    /// <summary>
    /// Responde una excepción de la operación con una falla que lleva su mensaje y el RelatesTo
    /// de la petición: sin él, el cliente no asocia la falla de Mono a su llamada
    /// </summary>
    class ManejadorFallas : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    class Programa
    {
        /// <summary>
        /// mono KAcRplanServer.exe host:puerto servicio
        /// </summary>
        static void Main(string[] args)
        {
            Servicio.CrearBaseDatos();
            string direccion = "net.tcp://" + args[0] + "/" + args[1];
            ServiceHost host = new ServiceHost(typeof(Servicio));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IKAcRplanWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorArreglos(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
                despachador.ErrorHandlers.Add(new ManejadorFallas());
            Console.WriteLine("KAcRplanServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
