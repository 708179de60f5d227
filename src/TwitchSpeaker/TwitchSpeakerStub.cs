using System;
using System.Diagnostics;
using System.Linq;

namespace TwitchSpeaker
{
	class TwitchSpeakerStub
	{
		static void Main()
		{
			var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
			var cmdLineArgs = string.Join(" ", args);
			try
			{
				_ = Process.Start("Speaker.bot.exe", cmdLineArgs);
			}
			catch (Exception)
			{ }
		}
	}
}
