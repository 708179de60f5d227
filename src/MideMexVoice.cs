/// <summary>
/// One MideMex voice, with its votes.
/// </summary>
public class MideMexVoice
{
    public string DisplayName { get; set; }
    public string ImageUrl { get; set; }
    public string Name { get; set; }
    public string Category { get; set; }
    public string Group { get; set; }
    public string ModelUuid { get; set; }
    public string Model { get; set; }
    public bool IsPrivate { get; set; }
    public bool Enabled { get; set; }
    public bool IsHidden { get; set; }
    public bool IsCustom { get; set; }
    public long UpVotes { get; set; }
    public long DownVotes { get; set; }
    public int Score { get; set; }
    public long TotalVotes { get; set; }

    public int GetQuality() => Score;
    public string GetName() => DisplayName;
    // The service's voice entries carry no language, gender or locale.
    public string GetLanguage() => null;
    public string GetGender() => null;
    public string GetLocale() => null;
}
