using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T on the application server, over net.tcp at
    /// net.tcp://servidor:puerto/ followed by the contract's name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;
        public T Channel { get; private set; }

        /// <summary>
        /// servidor is the server's IP or host name, puerto its port.
        /// </summary>
        public ServiceWrapper(string servidor, string puerto)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1));
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Aborts the factory and with it the channel it opened.
        /// </summary>
        public void Abort()
        {
            factory.Abort();
        }
    }
}
