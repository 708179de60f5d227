/*
 * Holds a voice name read from the JSON "name" field.
 */
using Newtonsoft.Json;

public class TtsMonsterVoice
{
    [JsonProperty("name")]
    public string Name { get; set; } = null;

    public string GetName() => Name;
}
