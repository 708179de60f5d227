using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// The JSON serializers of the settings, profile and viewer files: camel-case names, and values
/// read from a file take the place of the defaults.
/// </summary>
public static class FileSerializers
{
    public static readonly JsonSerializer LoadSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    public static readonly JsonSerializer SaveSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Formatting = Formatting.Indented
    };
}
