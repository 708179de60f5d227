/*
 * Contract for a speech engine: listing voices, synthesizing requests, reporting speaking state
 * and disconnecting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface IVoiceProvider
{
    Task<List<VoiceDescriptor>> GetVoicesAsync();

    bool IsSpeaking { get; }

    void Disconnect();

    void Synthesize(SpeechRequest request);
}
