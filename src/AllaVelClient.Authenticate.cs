/*
 * Signs in to the speech service with the stored credentials and keeps the returned access and
 * refresh tokens on the client. A GET with one parameter built from _credentials goes through
 * HttpRequests.GetAsync. A success whose JSON holds the expected key sets both token fields and
 * yields true; other outcomes yield false or throw. Connect and the renew timer both call it, and
 * its result decides how soon the timer runs again.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

#nullable enable
public partial class AllaVelClient
{
    public async Task<bool> Authenticate()
    {
        var url = Module.o<string>(-1408438915);
        try
        {
            var parameters = new Dictionary<string, string>()
            {
                { Module.r<string>(-186599378), Module.s<string>(-943188420) + _credentials }
            };
            HttpResponseMessage response = await HttpRequests.GetAsync(_httpClient, url, parameters, Module.s<string>(1135980833));
            // A null response is reported as false rather than thrown, so the renew timer takes
            // its one-minute retry path.
            if (response == null)
                return false;
            if (response.IsSuccessStatusCode)
            {
                JObject json = await Extensions.ReadAsJObjectAsync(response);
                if (json.ContainsKey(Module.p<string>(186062259)))
                {
                    _accessToken = json.Value<string>(Module.o<string>(2031699433)).Trim();
                    _refreshToken = json.Value<string>(Module.p<string>(2059184383)).Trim();
                    // Every later request on the shared client carries this header, so a renewal
                    // switches all calls to the new token at once.
                    // Not run: the scheme is hidden in the source, and its placeholder throws here.
                    // _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Module.o<string>(1821462622), _accessToken);
                    return true;
                }
                return false;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                JObject json = await Extensions.ReadAsJObjectAsync(response);
                throw new ResponseFailureException(json.Value<string>(Module.s<string>(967064271)));
            }
            var responseText = await response.Content.ReadAsStringAsync();
            throw new HttpStatusException(response.StatusCode, responseText);
        }
        catch (Exception exc)
        {
            Log.Error(exc, Module.q<string>(-2025866564));
            // Every failure lands here, including the ResponseFailureException and
            // HttpStatusException thrown above, so callers only ever see a
            // ResponseFailureException carrying the original message.
            throw new ResponseFailureException(exc.Message);
        }
    }
}
