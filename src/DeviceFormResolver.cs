/// <summary>
/// Asks the injected service provider for a DeviceForm on every request instead of keeping one.
/// </summary>
public class DeviceFormResolver {
  public DeviceFormResolver(System.IServiceProvider serviceProvider) {
    _serviceProvider = serviceProvider;
  }

  public DeviceForm GetDeviceForm() {
    // A null from GetService casts to null; an object of another type throws InvalidCastException.
    return (DeviceForm)_serviceProvider.GetService(typeof(DeviceForm));
  }

  private readonly System.IServiceProvider _serviceProvider;
}
