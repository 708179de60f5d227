/*
 * Status block of a JSON response: the creation time if there is one, a maturity flag, a success
 * flag and any error text.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class ResponseStatus
{
	[JsonProperty("created_at")]
	public DateTime?            CreatedAt { get; set; }
	[JsonProperty("is_mature")]
	public bool                 IsMature { get; set; }
	[JsonProperty("success")]
	public bool                 Success { get; set; }
	[JsonProperty("error")]
	public string ErrorMessage { get; set; }
}
