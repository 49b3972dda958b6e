// Stand-in: ocupa el lugar del servidor de aplicaciones Kactus. Aloja el contrato
// IKAcRplanWCF con el ServiceHost de Mono sobre net.tcp, con una base SQLite en memoria.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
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
        /// Campo privado de un objeto de Mono
        /// </summary>
        static object Campo(object objeto, string nombre)
        {
            return objeto.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objeto);
        }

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
            ChannelDispatcher despachador = (ChannelDispatcher)host.ChannelDispatchers[0];
            despachador.ErrorHandlers.Add(new ManejadorFallas());
            // El listener net.tcp de Mono deja en su cola al cliente que llega entre mirar la cola y registrar
            // una espera, y al avisar lee esperas[0] sin bloqueo. Una espera fija en el índice 0 evita lo
            // segundo; despertar las esperas mientras haya clientes en cola, lo primero
            object listener = Campo(despachador.Listener, "inner_listener");
            SynchronizedCollection<ManualResetEvent> esperas = (SynchronizedCollection<ManualResetEvent>)Campo(listener, "accept_handles");
            Queue<TcpClient> clientes = (Queue<TcpClient>)Campo(listener, "accepted_clients");
            esperas.Insert(0, new ManualResetEvent(false));
            Console.WriteLine("KAcRplanServer escuchando en " + direccion);
            while (true)
            {
                Thread.Sleep(20);
                if (clientes.Count > 0)
                    lock (esperas.SyncRoot)
                        foreach (ManualResetEvent espera in esperas)
                            espera.Set();
            }
        }
    }
}
