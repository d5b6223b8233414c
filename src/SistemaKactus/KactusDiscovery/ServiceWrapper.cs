using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF del servicio valueB en el servidor de aplicaciones valueA (host:puerto),
    // cifrado y autenticado por la seguridad de transporte de Windows.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
