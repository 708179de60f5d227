using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Downloads one file to a path, reporting progress, completion, failure and cancellation to the
/// callbacks the update window registers.
/// </summary>
public class DownloadJob : IDisposable
{
	private readonly HttpClient client = new HttpClient();
	private readonly string url;
	private readonly string path;
	private readonly CancellationToken cancellation;
	private Action<long?, long, double?> progressChanged;
	private Action completed;
	private Action failed;
	private Action canceled;

	public DownloadJob(string url, string path, object state, CancellationToken cancellation)
	{
		this.url = url;
		this.path = path;
		this.cancellation = cancellation;
	}

	public void OnProgressChanged(Action<long?, long, double?> callback) => progressChanged = callback;

	public void OnCompleted(Action callback) => completed = callback;

	public void OnFailed(Action callback) => failed = callback;

	public void OnCanceled(Action callback) => canceled = callback;

	public async Task StartDownloadAsync()
	{
		try
		{
			using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellation))
			{
				if (!response.IsSuccessStatusCode)
				{
					failed?.Invoke();
					return;
				}
				var total = response.Content.Headers.ContentLength;
				using (var source = await response.Content.ReadAsStreamAsync())
				using (var target = File.Create(path))
				{
					var buffer = new byte[81920];
					long received = 0;
					int read;
					while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellation)) > 0)
					{
						await target.WriteAsync(buffer, 0, read, cancellation);
						received += read;
						progressChanged?.Invoke(total, received, total.HasValue ? received * 100.0 / total.Value : (double?)null);
					}
				}
			}
			completed?.Invoke();
		}
		catch (OperationCanceledException)
		{
			canceled?.Invoke();
			throw;
		}
		catch (HttpRequestException)
		{
			failed?.Invoke();
		}
	}

	public void Dispose() => client.Dispose();
}
