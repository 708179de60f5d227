using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// The release feed the update window reads and the notice the main window sends. Only the members
/// those two call; the update issue writes the feed itself, so for now a release query fails the
/// way a failed download does, which the update window already handles.
/// </summary>
public class NotificationService
{
	public Task<Dictionary<string, ReleaseInfo>> GetReleasesAsync()
	{
		return Task.FromException<Dictionary<string, ReleaseInfo>>(new DownloadFailedException());
	}

	public Task<string> GetDownloadUrlAsync(string assetId)
	{
		return Task.FromException<string>(new DownloadFailedException());
	}

	public void Notify(string message)
	{
		Log.Information(message);
	}
}
