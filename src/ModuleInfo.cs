/*
 * Carries a module's name, version and image URL as JSON data; the name and version can't change
 * after the constructor sets them.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class ModuleInfo
{
    [JsonProperty("name")]
    public string Name { get; }
    [JsonProperty("version")]
	public string Version { get; }
	[JsonProperty("imageUrl")]
	public string          ImageUrl { get; protected set; }

	public ModuleInfo(string name, string version, string imageUrl)
	{
		Name = name;
		Version = version;
		ImageUrl   = imageUrl;
	}
}
