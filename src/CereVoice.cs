/// <summary>
/// One CereVoice voice as AllaVelClient reads it; the JSON keys of its fields are hidden in the
/// source, so the accessors follow the order the client reads them in.
/// </summary>
public class CereVoice
{
    public string Name;
    public int Gender;
    public string Language;
    public int SampleRate;
    public string Locale;
    public string _0naCssVleNPtFTcgSt1xosH3tiJ;
    public string _pAtlldgAfzTGnitnzrTdFO6PMlF;
    public string _kfrghrDaglkK1bR3vbqbsdge4U9;
    public string _PPcC8WV9U0KdHofoQsb35A2ai41;
    public string _CNRDqqIRvQNWGGYjTBN9W6FGsbn;
    public string _I9fev1kpQhHrTn9vhNYNHGTKWic;

    public string GetName() => Name;
    public string GetGender() => Gender.ToString();
    public string GetLanguage() => Language;
    public int GetSampleRate() => SampleRate;
    public string GetLocale() => Locale;
}
