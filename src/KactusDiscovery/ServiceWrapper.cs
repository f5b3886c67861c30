using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server at host and port. The channel
    /// comes from a WCF channel factory, so it is also an IClientChannel.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Serializes each operation with the types that its [ServiceKnownType] attributes name, so that
    /// an object[] can travel in a parameter or result typed object. Mono's own serializer behavior
    /// does not read those attributes. Client and server apply it to their endpoints alike.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly Type[] operationKnownTypes;

        public KnownTypesBehavior(OperationDescription operation)
            : base(operation)
        {
            operationKnownTypes = operation.SyncMethod.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), false)
                .Cast<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(operationKnownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(operationKnownTypes));
        }
    }
}
