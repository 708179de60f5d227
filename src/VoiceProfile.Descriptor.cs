/// <summary>
/// Pairs a voice descriptor, whose display name it exposes as Name, with adjustable volume, pitch
/// and rate that all default to 1.
/// </summary>
public class VoiceProfile
{
    private readonly VoiceDescriptor _Descriptor;

    public string Name => _Descriptor.DisplayName;

    public double Volume { get; set; }

    public double Pitch { get; set; }

    public double Rate { get; set; }

    public VoiceProfile(VoiceDescriptor descriptor, double volume = 1d, double pitch = 1d, double rate = 1d)
    {
        _Descriptor = descriptor;
        Volume = volume;
        Pitch = pitch;
        Rate = rate;
    }
}
