// Stand-in for the maker's channel library: builds a WCF channel to the service named serviceName
// under the application server's address, over net.tcp, which carries the sessions the contract requires.
using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(new Uri(new Uri(address), serviceName)));
            Channel = factory.CreateChannel();
        }
    }
}
