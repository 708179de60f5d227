/*
 * Fetches the available voices and maps each JSON entry to a CereVoice, keeping the response
 * order. A null response gives an empty list, and so does a successful body without the expected
 * key. An error status and every other exception surface as HttpStatusException after logging.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

#nullable enable
public partial class AllaVelClient
{
    public async Task<List<CereVoice>> GetVoices()
    {
        var url = Module.r<string>(-1628460967);
        try
        {
            HttpResponseMessage response = await HttpRequests.GetAsync(_httpClient, url, null, Module.s<string>(-14147329));
            if (response != null && response.IsSuccessStatusCode)
            {
                JObject json = await Extensions.ReadAsJObjectAsync(response);
                if (json.ContainsKey(Module.o<string>(-749965074)))
                {
                    var voicesArray = json.Value<JArray>(Module.p<string>(-192446054));
                    var voices = new List<CereVoice>();
                    foreach (var voice in voicesArray)
                    {
                        // Gender is 0 only when the field equals one fixed string, and 1 for any
                        // other value, including a missing field. SampleRate accepts either a
                        // number or an array of numbers. For an array, the last element is taken,
                        // so [8000, 16000, 22050] gives 22050.
                        var allavelVoice = new CereVoice
                        {
                            Name = voice.Value<string>(Module.s<string>(1980563643)),
                            Gender = voice.Value<string>(Module.o<string>(-147018049)) == Module.r<string>(-1701140915) ? 0 : 1,
                            Language = voice.Value<string>(Module.o<string>(77100466)),
                            SampleRate = voice.Value<JToken>(Module.q<string>(-804899142)).Type == JTokenType.Array
                                ? voice.Value<JToken>(Module.p<string>(1358906002)).Children().Values<int>().Last()
                                : voice.Value<int>(Module.q<string>(-804899142)),
                            Locale = voice.Value<string>(Module.s<string>(999352043)),
                            _0naCssVleNPtFTcgSt1xosH3tiJ = voice.Value<string>(Module.q<string>(-194415431)),
                            _pAtlldgAfzTGnitnzrTdFO6PMlF = voice.Value<string>(Module.p<string>(-627692612)),
                            _kfrghrDaglkK1bR3vbqbsdge4U9 = voice.Value<string>(Module.p<string>(1245429512)),
                            _PPcC8WV9U0KdHofoQsb35A2ai41 = voice.Value<string>(Module.p<string>(1302167757)),
                            _CNRDqqIRvQNWGGYjTBN9W6FGsbn = voice.Value<string>(Module.s<string>(1727188800)),
                            _I9fev1kpQhHrTn9vhNYNHGTKWic = voice.Value<string>(Module.q<string>(-541348078))
                        };
                        voices.Add(allavelVoice);
                    }

                    return voices;
                }
            }
            else if (response != null)
            {
                var responseText = await response.Content.ReadAsStringAsync();
                throw new HttpStatusException(response.StatusCode, responseText);
            }
        }
        catch (Exception exc)
        {
            Log.Error(exc, Module.p<string>(-1062939170));
            // The HttpStatusException thrown above is wrapped again here with only its message, so
            // its status code does not reach the caller.
            throw new HttpStatusException(exc.Message);
        }
        // Reached when the response is null or the JSON lacks the voices key.
        return new List<CereVoice>();
    }

}
