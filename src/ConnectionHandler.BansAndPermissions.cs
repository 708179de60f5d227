/*
 * Reacts to ban and timeout events and checks custom-command permissions for ConnectionHandler.
 * Ban and timeout handlers query the speech engine for the target's voice and post a message built
 * from the returned playback flags. Timeouts also store an expiry per viewer id in timeoutEnds.
 */
using System;
using System.Runtime.CompilerServices;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUserBanned(object sender, BanRequest request)
	{
		// When this setting is off, a ban produces no speech-engine call and no message.
		if (!settings.StopAndSkipOnBan)
		{
			return;
		}

		PlaybackFlags playback = speechEngine.FindVoice(GetTargetLogin(request), null);
		// The stopped and skipped parts become empty strings when the flags show neither, leaving
		// only the login and fixed text.
		this.RaiseMessageReceived(Module.s<string>(869557189), Concatenate(GetTargetLogin(request), Module.q<string>(493314693), IsCurrentStopped(playback) ? Module.q<string>(550052938) : string.Empty, IsAnySkipped(playback) ? FormatText(Module.p<string>(-1571193914), GetSkippedCount(playback)) : string.Empty));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUserTimedOut(object sender, TimeoutRequest request)
	{
		// The cooldown carries the request so its Renew callback can recompute the expiry on a
		// repeat timeout.
		TimeoutCooldown cooldown = new TimeoutCooldown();
		cooldown.request = request;
		Viewer viewer = this.cache.TimeoutViewerByName(GetTargetLogin(cooldown.request));
		// The timeout is recorded whenever the viewer is found, even with StopAndSkipOnTimeout
		// off. An unknown viewer is not recorded.
		if (viewer != null)
		{
			// AddOrUpdate keeps one expiry per viewer id; a repeat timeout replaces the stored
			// time via the cooldown's Renew, so the cooldown always reflects the latest
			// timeout.
			this.timeoutEnds.AddOrUpdate(viewer.Id, DateTime.Now.AddSeconds(GetDuration(cooldown.request)), cooldown.Renew);
		}

		if (this.settings.StopAndSkipOnTimeout)
		{
			PlaybackFlags playback = this.speechEngine.FindVoice(GetTargetLogin(cooldown.request), null);
			this.RaiseMessageReceived(Module.t<string>(-1944456162), FormatText(Module.r<string>(1513098492), cooldown.request, IsCurrentStopped(playback) ? Module.q<string>(550052938) : string.Empty, IsAnySkipped(playback) ? FormatText(Module.p<string>(-1571193914), GetSkippedCount(playback)) : string.Empty));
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
		// The nickname replaces the display name only when it is non-empty and the swap setting is
		// on.
		if (!IsEmpty(viewer.Nickname) && settings.SwapNameWithNickname)
		{
			text = viewer.Nickname;
		}
		return text;
	}

	private bool HasPermission(Viewer viewer)
	{
		// The first role the viewer holds that is also permitted returns true. For example, a
		// subscribed moderator passes if either Moderator or Subscriber is permitted.
		if (viewer.Role == ViewerRole.Broadcaster && HasRole(settings.customCommands.Permissions, UserRole.Broadcaster))
		{
			return true;
		}
		if (viewer.Role == ViewerRole.Moderator && HasRole(settings.customCommands.Permissions, UserRole.Moderator))
		{
			return true;
		}
		if (viewer.Subscribed && HasRole(settings.customCommands.Permissions, UserRole.Subscriber))
		{
			return true;
		}
		if (viewer.Role == ViewerRole.Vip && HasRole(settings.customCommands.Permissions, UserRole.Vip))
		{
			return true;
		}
		if (viewer.Regular && HasRole(settings.customCommands.Permissions, UserRole.Regular))
		{
			return true;
		}
		// If Viewer is permitted, every viewer passes.
		return HasRole(settings.customCommands.Permissions, UserRole.Viewer);
	}

	private void IgnoreEvent3(object sender, string value)
	{
	}

	private void IgnoreEvent4(object sender, string value)
	{
	}
}
