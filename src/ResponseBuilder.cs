using Newtonsoft.Json.Linq;

/// <summary>
/// Builds the answer to one control message: its data on success, its error text otherwise.
/// </summary>
public class ResponseBuilder
{
    private readonly ClientMessage message;

    public ResponseBuilder(ClientMessage message)
    {
        this.message = message;
    }

    public JObject Success(JObject data) => data ?? new JObject();

    public JObject Error(string error) => new JObject { ["error"] = error };
}
