/*
 * Holds the custom voice command list and the user roles allowed to use it, both mapped to JSON
 * keys by Newtonsoft.Json; only the role setting raises a change notification, through
 * ChangeNotifier.SetProperty.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using static ObfuscationMethods;

public class CustomCommandSettings : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	[JsonProperty("commands")]
	public ObservableCollection<VoiceCommand> Commands = new ObservableCollection<VoiceCommand>();

	/// <summary>
	/// Starts with all five listed roles combined as flags.
	/// </summary>
	private UserRole _permissions = UserRole.Broadcaster | UserRole.Moderator | UserRole.Subscriber | UserRole.Vip | UserRole.Regular;

	[JsonProperty("permissions")]
	public UserRole Permissions
	{
		get
		{
			return _permissions;
		}
		set
		{
			ChangeNotifier.SetProperty(this, ref _permissions, value, PropertyChanged, GetString(1847214779));
		}
	}
}
