using System.ServiceModel;

namespace KactusDiscovery {
  public class ServiceWrapper<T> {
    public T Channel { get; private set; }

    public ServiceWrapper(string address, string service) {
      ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + address + "/" + service));
      Channel = factory.CreateChannel();
    }
  }
}
