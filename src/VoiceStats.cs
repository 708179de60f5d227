/// <summary>
/// The votes of one MideMex voice; its score is the share of up votes, in percent.
/// </summary>
public class VoiceStats
{
    public string Name { get; set; }
    public string ModelUuid { get; set; }
    public long UpVotes { get; set; }
    public long DownVotes { get; set; }
    public long TotalVotes => UpVotes + DownVotes;
    public int Score => TotalVotes == 0 ? 0 : (int)(UpVotes * 100 / TotalVotes);
}
