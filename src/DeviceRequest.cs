/// <summary>
/// What a test speech from the device and voice dialogs carries along, so each dialog lists only its own
/// requests and can load one back.
/// </summary>
public class DeviceRequest
{
    public VoiceSettings Settings { get; set; }

    public string Text { get; set; }
}
