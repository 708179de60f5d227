/*
 * Wraps a viewer count for event handlers, with JSON name "viewers". It is built empty or copied
 * from ViewerCountData.
 */
using System;

using Newtonsoft.Json;

public class ViewerCountEventArgs
	: EventArgs
{
	private System.Int32 _viewers;

	[JsonProperty("viewers")]
	public System.Int32 Viewers
	{
		get {
			return _viewers;
		}
		set {
			_viewers = value;
		}
	}

	public ViewerCountEventArgs()
	{
	}

	public ViewerCountEventArgs(ViewerCountData data)
	{
		this.Viewers = data.Viewers;
	}
}
