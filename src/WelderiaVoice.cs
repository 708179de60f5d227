using Newtonsoft.Json;

/// <summary>
/// One voice entry from the service's JSON; each property binds to the lowercase key named in its
/// attribute.
/// </summary>
public class WelderiaVoice
{
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("engine")]
    public string Engine { get; set; }
    [JsonProperty("language")]
    public string Language { get; set; }
    [JsonProperty("locale")]
    public string Locale { get; set; }
    /// <summary>
    /// Read as an integer here, unlike the "M"/"F" text codes VoiceGender matches.
    /// </summary>
    [JsonProperty("gender")]
    public int Gender { get; set; }

    public string GetName() => Name;
    public string GetLanguage() => Language;
    public string GetGender() => Gender.ToString();
}
