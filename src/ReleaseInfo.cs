using System;
using System.IO;

/// <summary>
/// One release of the update feed, as the update window reads it.
/// </summary>
public class ReleaseInfo
{
	public string Name { get; set; }

	public Version Version { get; set; }

	public string FileName { get; set; }

	public string AssetId { get; set; }

	public string Body { get; set; }

	public string GetName() => Name;

	public Version GetVersion() => Version;

	public string GetVersionText() => Version?.ToString();

	public string GetFileName() => FileName;

	public string GetAssetId() => AssetId;

	public string GetBody() => Body;

	public bool IsNewerThan(Version version) => Version > version;

	public bool IsValidDownload(string path) => File.Exists(path);
}
