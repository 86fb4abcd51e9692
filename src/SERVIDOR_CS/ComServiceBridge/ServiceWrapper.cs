using System;

using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            // The path is the contract type's name; the server must listen there without security.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));

            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
