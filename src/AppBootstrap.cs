using System;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;

/// <summary>
/// What the program holds for the whole run: its name and version, the log level switches, the
/// service container and the main window.
/// </summary>
public static class AppBootstrap
{
	public static readonly string AppName = typeof(AppBootstrap).Assembly.GetName().Name;

	public static readonly Version CurrentVersion = typeof(AppBootstrap).Assembly.GetName().Version;

	public static readonly LoggingLevelSwitch FileLevelSwitch = new LoggingLevelSwitch();

	public static readonly LoggingLevelSwitch ConsoleLevelSwitch = new LoggingLevelSwitch();

	public static IServiceProvider Services { get; set; }

	public static Form MainForm { get; set; }

	/// <summary>
	/// The container the main window is built from, with the loaded settings.
	/// </summary>
	public static ServiceProvider CreateServices(BotSettings settings)
	{
		return new ServiceCollection()
			.AddSingleton(settings)
			.AddSingleton(provider => TokenStore.Open())
			.AddSingleton<ViewerCache>()
			.AddSingleton<ProfileRepository>()
			.AddSingleton<NotificationService>()
			.AddSingleton<VoiceHistoryStore>()
			.AddSingleton<RewardRedemptionStore>()
			.AddSingleton<UsageTracker>()
			.AddSingleton<SpeechEngine>()
			.AddSingleton<UdpDiscoveryListener>()
			.AddSingleton<ConnectionHandler>()
			.AddSingleton<EventSocketClient>()
			.AddSingleton<AudioDeviceNotifier>()
			.AddSingleton<TipSpeakerClient>()
			.AddSingleton<SpeakerWebSocketServer>()
			.AddSingleton<VoiceSettingsFormResolver>()
			.AddSingleton<DeviceFormResolver>()
			.AddTransient<DeviceForm>()
			.AddTransient<VoiceSettingsForm>()
			.AddSingleton<MainForm>()
			.BuildServiceProvider();
	}
}
