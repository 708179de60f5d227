/*
 * Holds a user's ID, username and display name as JSON-mapped properties over private fields.
 * Json.NET can fill it through the parameterless constructor, or it can be built directly from a
 * GoalPayload. The payload constructor reads every value from nested members under
 * b._ZaydDYx7WelM1XaXSWlaIJkDXMQ, so a null reference anywhere on those paths makes it throw
 * NullReferenceException.
 */
using Newtonsoft.Json;

public class UserDetails : UserInfoBase
{
	private string _userId;
	private string _userName;
	private string _displayName;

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
	/// ctor
	/// </summary>
	public UserDetails() : base()
	{
	}

	/// <summary>
	/// Copies twelve values from b. UserId, UserName and DisplayName come from
	/// ..._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._OF2ivzA2tZcjeY6UJsfjCedP8Oe. Seven fields come from the
	/// sibling ..._ZvyOt4geoxc65sshtPE5FsjiZrD. _clJa2mTf1nzW5CsrF1Dzslp9sul and
	/// _z2Oa9yHA9pq7Jq3ieicx0c9wKenA come from shallower members. Each assignment is independent,
	/// so reordering them changes nothing.
	/// </summary>
	public UserDetails(GoalPayload b)
	{
		_yKV4rJcznXmjnCUfrOXNaZXT2gc = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._GmOws3E3Y39CwsRT8b2A7jvjGGP;
		_clJa2mTf1nzW5CsrF1Dzslp9sul = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._Z5ZqrLpi19zAUeb8Yn93821eivI;
		// The property setters only store the value, so this has the same effect as writing
		// _userId directly.
		UserId = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._OF2ivzA2tZcjeY6UJsfjCedP8Oe._LEBtDTI8Gua67NUqwFYtvDInlBD;
		_T2tGU6Q4qZxwKtEYTU1BMDffMyN = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._stkIvyXeEFTM68q1HPxnaM8tNSh;
		_z2Oa9yHA9pq7Jq3ieicx0c9wKenA = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._GOqou0RCNRjws5AKKZrKPaiCp5O;
		_e42FS2Z0lj0dgEY4tQotYKSduhI = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._1rx6POdrfsJ3hFbfojogH1XhUIB;
		_Q7n45e0C20ZboblonTDP1kLfB96 = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._mTwzYxIkViFw0BbCakgFzTDbe8E;
		_ooba4hYG47Ngnu1Z8NcBwAaHZH9 = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._ZLciZ9UoZUf49qgFOcbHroJrtrF;
		UserName = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._OF2ivzA2tZcjeY6UJsfjCedP8Oe._0eZdrVagcAFeDW4mYGVxHxwzI8d;
		DisplayName = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._OF2ivzA2tZcjeY6UJsfjCedP8Oe._EXfJlGv1d4UrU203tyViGQdM2k;
		_gvMN63blKHLArkalW1kFEXyga0s = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._zZdsQxhajVhnmWGE8rlyCd5YKAW;
		_PF7VWw3bO7LB7THf4BlhHfxzT0o = b._ZaydDYx7WelM1XaXSWlaIJkDXMQ._5g8Eo6VLFsCN9xwrkbFGRyF9EHb._ZvyOt4geoxc65sshtPE5FsjiZrD._I2wfbF2grC7qLE6kPIku4OSUPMH;
	}
}
