using System;
using System.Runtime.CompilerServices;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUserBanned(object sender, BanRequest request)
	{
		PlaybackFlags voice = default;
		// When the setting is off, bans are ignored entirely and no voice lookup or message
		// happens.
		if (!settings.StopAndSkipOnBan)
		{
			return;
		}

		voice = heartbeat.FindVoice(bfm(request), null);
		this.RaiseMessageReceived(Module.s<string>(869557189), bet(bfn(request), Module.q<string>(493314693), beo(voice) ? Module.q<string>(550052938) : string.Empty, bep(voice) ? bes(Module.p<string>(-1571193914), ber(voice)) : string.Empty));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUserTimedOut(object sender, TimeoutRequest request)
	{
		ConnectionHandler._QEz4kCuIpjLB2o0RHMpmdkYpumM closure = new ConnectionHandler._QEz4kCuIpjLB2o0RHMpmdkYpumM();
		closure._Pst9O3VshrhYwXq8wgTdvlqeeVo = request;
		// The cooldown is recorded even when StopAndSkipOnTimeout is off; only the speech-stopping
		// step below depends on that setting.
		Viewer viewer = this.cache.TimeoutViewerByName(bfm(closure._Pst9O3VshrhYwXq8wgTdvlqeeVo));
		if (viewer != null)
		{
			// AddOrUpdate keeps one expiry per viewer id; a repeat timeout replaces the stored
			// time via the closure's update function, so the cooldown always reflects the latest
			// timeout.
			this.cooldowns.AddOrUpdate(viewer.Id, DateTime.Now.AddSeconds(bfo(closure._Pst9O3VshrhYwXq8wgTdvlqeeVo)), new Func<string, DateTime, DateTime>(closure._5AbYpmgbA8qpf9rIzzBobTMGTTH));
		}

		if (this.settings.StopAndSkipOnTimeout)
		{
			PlaybackFlags voice = this.heartbeat.FindVoice(bfm(closure._Pst9O3VshrhYwXq8wgTdvlqeeVo), null);
			this.RaiseMessageReceived(Module.t<string>(-1944456162), bey(Module.r<string>(1513098492), closure._Pst9O3VshrhYwXq8wgTdvlqeeVo, beo(voice) ? Module.q<string>(550052938) : string.Empty, bep(voice) ? bes(Module.p<string>(-1571193914), ber(voice)) : string.Empty));
		}
	}

	private void IgnoreEvent1(object sender, string value)
	{
	}

	private void IgnoreEvent2(object sender, string value)
	{
	}

	private string GetDisplayName(Viewer viewer)
	{
		string text = viewer.Display;
		// The nickname is used only when one is set and swapping is enabled; otherwise the display
		// name is spoken.
		if (!bfc(viewer.Nickname) && settings.SwapNameWithNickname)
		{
			text = viewer.Nickname;
		}
		return text;
	}

	/// <summary>
	/// Roles are checked in order and the first allowed match wins; a viewer matching no allowed
	/// role still passes if plain viewers are permitted.
	/// </summary>
	private bool HasPermission(Viewer viewer)
	{
		if (viewer.Role == ViewerRole.Broadcaster && bfp(settings.customCommands.Permissions, UserRole.Broadcaster))
		{
			return true;
		}
		if (viewer.Role == ViewerRole.Moderator && bfp(settings.customCommands.Permissions, UserRole.Moderator))
		{
			return true;
		}
		if (viewer.Subscribed && bfp(settings.customCommands.Permissions, UserRole.Subscriber))
		{
			return true;
		}
		if (viewer.Role == ViewerRole.Vip && bfp(settings.customCommands.Permissions, UserRole.Vip))
		{
			return true;
		}
		if (viewer.Regular && bfp(settings.customCommands.Permissions, UserRole.Regular))
		{
			return true;
		}
		return bfp(settings.customCommands.Permissions, UserRole.Viewer);
	}

	private void IgnoreEvent3(object sender, string value)
	{
	}

	private void IgnoreEvent4(object sender, string value)
	{
	}
}
