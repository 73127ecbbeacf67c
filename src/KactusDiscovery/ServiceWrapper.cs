using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF channel to the application server: address is its host:port and service the
    /// name the service is published under, reached over net.tcp with no security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + "/" + service));
            Channel = factory.CreateChannel();
        }
    }
}
