/// <summary>
/// One CereVoice voice as AllaVelClient reads it; the JSON keys of its fields are hidden in the
/// source, so the accessors follow the order the client reads them in.
/// </summary>
public class CereVoice
{
    public string _YDEMz1GoKi4fsimtmvq6ekS0xGD;
    public int _m45bSmZGG55fIadGUh8IF7VVrp3;
    public string _VP3ILk5ERN0A2gGdL9FXcF3R8Vu;
    public int _4s8S0vSzAtyUY4iTMHz86U04ASF;
    public string _hADCWosSA4sMMQc2ixBswHXR1Bb;
    public string _0naCssVleNPtFTcgSt1xosH3tiJ;
    public string _pAtlldgAfzTGnitnzrTdFO6PMlF;
    public string _kfrghrDaglkK1bR3vbqbsdge4U9;
    public string _PPcC8WV9U0KdHofoQsb35A2ai41;
    public string _CNRDqqIRvQNWGGYjTBN9W6FGsbn;
    public string _I9fev1kpQhHrTn9vhNYNHGTKWic;

    public string GetName() => _YDEMz1GoKi4fsimtmvq6ekS0xGD;
    public string GetGender() => _m45bSmZGG55fIadGUh8IF7VVrp3.ToString();
    public string GetLanguage() => _VP3ILk5ERN0A2gGdL9FXcF3R8Vu;
    public int GetSampleRate() => _4s8S0vSzAtyUY4iTMHz86U04ASF;
    public string GetLocale() => _hADCWosSA4sMMQc2ixBswHXR1Bb;
}
