/*
 * Ends the session. The renew timer is detached and stopped first, so no renewal can authenticate
 * again during the disconnect, and then a GET goes to the disconnect URL. Failures are logged and
 * never rethrown, so Disconnect completes normally even on an error status.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

#nullable enable
public partial class AllaVelClient
{
    public async Task Disconnect()
    {
        var url = Module.q<string>(1193315157);
        try
        {
            _renewTimer.Elapsed -= OnRenewTimerElapsed;
            _renewTimer.Stop();
            HttpResponseMessage response = await HttpRequests.GetAsync(_httpClient, url, null, Module.o<string>(-560550819));
            if (response == null || response.IsSuccessStatusCode)
                return;
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                JObject json = await Extensions.ReadAsJObjectAsync(response);
                // This exception and the one below are caught just after, only to be logged.
                throw new RequestFailureException(json.Value<string>(Module.s<string>(967064271)));
            }
            var responseText = await response.Content.ReadAsStringAsync();
            throw new HttpStatusException(response.StatusCode, responseText);
        }
        catch (Exception exc)
        {
            Log.Error(exc, Module.s<string>(1252726886));
        }
    }
}
