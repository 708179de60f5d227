using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public partial class ConnectionKeeper
{
    /// <summary>
    /// Sends a one-field JSON object carrying auth_token through SendJson.
    /// </summary>
    private async Task UploadPayloadAsync()
    {
        var jobject = new JObject();
        jobject["auth_token"] = "<value>";

        this.SendJson(jobject);
    }
}
