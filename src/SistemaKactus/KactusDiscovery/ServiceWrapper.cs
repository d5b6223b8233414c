using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF del servicio en el servidor de aplicaciones servidor (host:puerto),
    // cifrado y autenticado por la seguridad de transporte de Windows.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            // The server must use a binding with the same transport security, or the connection is
            // refused.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
