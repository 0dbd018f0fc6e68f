using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF client channel of contract T to the application server at
    /// net.tcp://valueA:valueB/(name of T); valueA is the server's host and valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
