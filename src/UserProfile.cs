using Newtonsoft.Json;

using System;

/// <summary>
/// Viewer identity event; IsTest marks events that are tests.
/// </summary>
public class UserProfile : EventArgs
{
	private string _userId;
	private string _userName;
	private string _displayName;
	private bool _isTest;

	/// <summary>
	/// ID of the user
	/// </summary>
	[JsonProperty("userId")]
	public string UserId
	{
		get => _userId;
		set => _userId = value;
	}

	/// <summary>
	/// Username of the user
	/// </summary>
	[JsonProperty("userName")]
	public string UserName
	{
		get => _userName;
		set => _userName = value;
	}

	/// <summary>
	/// Display name of the user
	/// </summary>
	[JsonProperty("displayName")]
	public string DisplayName
	{
		get => _displayName;
		set => _displayName = value;
	}

	/// <summary>
	/// If true, the event is a test
	/// </summary>
	[JsonProperty("isTest")]
	public bool IsTest
	{
		get => _isTest;
		set => _isTest = value;
	}

	/// <summary>
	/// ctor
	/// </summary>
	public UserProfile()
	{
	}

	/// <summary>
	/// Copies four flat fields straight from the chat payload with no check, so null strings stay
	/// null.
	/// </summary>
	public UserProfile(ChatUserPayload payload)
	{
		UserId = payload.UserId;
		UserName = payload.UserName;
		DisplayName = payload.DisplayName;
		IsTest = payload.IsTest;
	}
}
