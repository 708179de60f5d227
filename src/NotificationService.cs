using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

/// <summary>
/// The release feed the update window reads: the latest release of each update channel and the
/// address of a release's download, at the address set in UPDATE_URL (the code names none). And
/// the notice the main window sends.
/// </summary>
public class NotificationService
{
	private readonly HttpClient client = new HttpClient();

	public async Task<Dictionary<string, ReleaseInfo>> GetReleasesAsync()
	{
		return JsonConvert.DeserializeObject<Dictionary<string, ReleaseInfo>>(await GetAsync("releases").ConfigureAwait(false));
	}

	public Task<string> GetDownloadUrlAsync(string assetId)
	{
		return GetAsync("assets/" + Uri.EscapeDataString(assetId));
	}

	public void Notify(string message)
	{
		Log.Information(message);
	}

	// A feed with no address, or one that does not answer, fails the way the update window handles.
	private async Task<string> GetAsync(string route)
	{
		string address = Environment.GetEnvironmentVariable("UPDATE_URL") ?? throw new DownloadFailedException();
		try
		{
			using (var response = await client.GetAsync(address + route).ConfigureAwait(false))
			{
				if (!response.IsSuccessStatusCode)
					throw new DownloadFailedException();
				return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}
		}
		catch (HttpRequestException)
		{
			throw new DownloadFailedException();
		}
	}
}
