/*
 * Turns text into audio by POSTing the text to the synthesis URL. The voice's name, its sample
 * rate and two of its string fields go along as query parameters. A successful response body is
 * copied into a new MemoryStream, a non-success status returns null, and any exception is logged
 * and rethrown as HttpStatusException.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;


#nullable enable

public partial class AllaVelClient
{
    public async Task<MemoryStream> SynthesizeSpeech(CereVoice voice, string text)
    {
        var parameters = new Dictionary<string, string>
        {
            { Module.o<string>(1373225592), voice.Name },
            { Module.o<string>(1590403255), Module.q<string>(-1485358121) },
            { Module.r<string>(253197857), voice.SampleRate.ToString() },
            { Module.s<string>(999352043), voice._pAtlldgAfzTGnitnzrTdFO6PMlF },
            { Module.p<string>(-1289892150), voice._0naCssVleNPtFTcgSt1xosH3tiJ }
        };
        var url = Module.o<string>(1976172617) + QueryStringExtensions.ToQueryString(parameters);
        try
        {
            var response = await HttpRequests.PostAsync(_httpClient, url, text, Module.s<string>(954659236), Module.r<string>(-1681968450));
            if (response.IsSuccessStatusCode)
            {
                // The copy runs in 16 KB chunks until ReadAsync returns 0. Write leaves the stream
                // position at the end, so a caller must rewind the stream before reading it.
                var audioStream = new MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    byte[] buffer = new byte[16384];
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        audioStream.Write(buffer, 0, bytesRead);
                    }
                }
                return audioStream;
            }
        }
        catch(Exception exc)
        {
            Log.Error(exc, Module.r<string>(566807661));
            throw new HttpStatusException(exc.Message);
        }
        return null;
    }
}
