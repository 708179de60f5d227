using System;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

internal static class Program
{
	[STAThread]
	private static void Main(string[] args)
	{
		Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose()
			.WriteTo.Console(levelSwitch: AppBootstrap.ConsoleLevelSwitch)
			.WriteTo.File(AppPaths.GetDataPath("log.txt"), levelSwitch: AppBootstrap.FileLevelSwitch)
			.CreateLogger();
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		var settings = BotSettings.ReadConfig();
		using (var services = AppBootstrap.CreateServices(settings))
		{
			AppBootstrap.Services = services;
			AppBootstrap.MainForm = services.GetRequiredService<MainForm>();
			Application.Run(AppBootstrap.MainForm);
		}
		Log.CloseAndFlush();
	}
}
