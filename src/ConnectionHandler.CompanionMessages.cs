/*
 * Handles discovery messages from a companion connection by matching the message type text and
 * reading fields from the JSON payload that comes with it. Each branch handles one message type
 * and acts on the shared settings, speechEngine, cache or profiles, usually reporting the change
 * through RaiseMessageReceived. Every branch returns or is the last one, so at most one runs per
 * message. The branches cover role permissions, the speak toggle, enabling and disabling, forced
 * viewers, playback control, ignored-voice profiles, say-everything mode, direct speech requests,
 * per-viewer voice settings and copying a viewer's last voice into a personal profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

public partial class ConnectionHandler
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnDiscoveryMessage(object sender, DiscoveryMessageEventArgs e)
	{
		// The matcher is only used by the ignored-voices profile branch further down.
		var matcher = new ProfileNameMatcher();
		var messageType = e.PayloadText;
		var payload = e.PayloadJson;

		// Each role key found in the payload sets or clears that role's flag in
		// settings.Permissions, depending on the key's value.
		if (messageType == Module.r<string>(1956819037))
		{
			var roles = new Dictionary<string, UserRole>
			{
				{ Module.r<string>(-428546854), UserRole.Moderator },
				{ Module.q<string>(-754166658), UserRole.Subscriber },
				{ Module.r<string>(-1948052974), UserRole.Vip },
				{ Module.p<string>(-774810132), UserRole.Regular },
				{ Module.t<string>(420895921), UserRole.Viewer }
			};
			foreach (var role in roles)
			{
				// Roles missing from the payload keep their current permission bit.
				if (!HasKey(payload, role.Key))
				{
					continue;
				}
				var state = ToText(payload[role.Key]);
				if (state == Module.t<string>(-719377575))
				{
					if (!settings.events.Speak)
					{
						return;
					}
					RaiseMessageReceived(Module.s<string>(-234342759), string.Concat(Module.s<string>(213181935), role.Key, Module.t<string>(45847692)));
					// Clears only this role's bit: with Permissions = Moderator | Vip, disabling
					// Vip leaves Moderator set.
					settings.Permissions &= ~role.Value;
				}
				else if (state == Module.q<string>(-56928433))
				{
					if (settings.events.Speak)
					{
						return;
					}
					RaiseMessageReceived(Module.r<string>(-848398462), string.Concat(Module.r<string>(767895556), role.Key, Module.p<string>(-1349993749)));
					// Sets this role's bit with a bitwise OR, so it is set once even if it was
					// already present.
					settings.Permissions |= role.Value;
				}
			}
			return;
		}

		if (messageType == Module.r<string>(1394729275))
		{
			if (!HasKey(payload, Module.t<string>(1749795311)))
			{
				return;
			}
			var state = ToText(payload[Module.p<string>(202942901)]);
			// Speak only changes, and is only announced, when the requested state differs from the
			// current one, so a repeated message does nothing.
			if (state == Module.r<string>(1699155359))
			{
				if (settings.events.Speak)
				{
					RaiseMessageReceived(Module.r<string>(-848398462), Module.s<string>(1249581307));
					settings.events.Speak = false;
				}
			}
			else if (state == Module.r<string>(1005290065))
			{
				if (!settings.events.Speak)
				{
					RaiseMessageReceived(Module.p<string>(-1098111826), Module.q<string>(1669198592));
					settings.events.Speak = true;
				}
			}
			return;
		}

		if (messageType == Module.p<string>(-241271627) || messageType == Module.t<string>(-719377575))
		{
			// Both message types take this path. It empties the queue, stops current speech and
			// then disables the handler.
			RaiseMessageReceived(Module.r<string>(-848398462), Module.q<string>(1248051202));
			speechEngine.ClearQueue();
			speechEngine.Stop();
			settings.Enabled = false;
			return;
		}

		if (messageType == Module.s<string>(-2116293948) || messageType == Module.p<string>(1692504784))
		{
			RaiseMessageReceived(Module.r<string>(-848398462), Module.t<string>(-1941558983));
			settings.Enabled = true;
			return;
		}

		if (messageType == Module.t<string>(537641974))
		{
			var state = ToText(payload[Module.r<string>(-1901946643)]);
			var name = ToText(payload[Module.p<string>(1866026084)]);
			// A missing id field gives null through ?., so the lookup falls back to the name. When
			// both are present, the id is used.
			var userId = payload[Module.r<string>(596557154)]?.Value<int?>();
			Viewer viewer = null;
			if (userId.HasValue)
			{
				viewer = cache.FindViewerById(userId.ToString());
			}
			else if (!string.IsNullOrEmpty(name))
			{
				viewer = cache.FindViewerByName(name);
			}
			// Unknown viewers are ignored without a message.
			if (viewer == null)
			{
				return;
			}
			// Forced is set only when the state equals this value, compared ignoring case. Any
			// other value, including null, clears it.
			cache.TrySetForced(viewer, string.Equals(state, Module.t<string>(-1196216453), StringComparison.OrdinalIgnoreCase));
			return;
		}

		if (messageType == Module.q<string>(-1454445039))
		{
			// Stop is only called and announced while the engine reports itself available.
			if (speechEngine.IsAvailable)
			{
				RaiseMessageReceived(Module.t<string>(-299463134), Module.r<string>(-1054724498));
				speechEngine.Stop();
			}
			return;
		}

		if (messageType == Module.q<string>(305200595))
		{
			RaiseMessageReceived(Module.t<string>(-299463134), Module.s<string>(-223190118));
			speechEngine.Pause();
			return;
		}

		if (messageType == Module.t<string>(368725412))
		{
			RaiseMessageReceived(Module.s<string>(-234342759), Module.s<string>(-1482808706));
			speechEngine.ClearQueue();
			return;
		}

		if (messageType == Module.t<string>(-1119235874))
		{
			RaiseMessageReceived(Module.s<string>(-234342759), Module.r<string>(-624410268));
			speechEngine.Resume();
			return;
		}

		if (messageType == Module.s<string>(-941969774))
		{
			matcher.Name = ToText(payload[Module.s<string>(-941969774)]);
			// This name, compared ignoring case in the current culture, clears the ignored-voices
			// profile instead of looking one up.
			if (string.Equals(matcher.Name, Module.s<string>(-1270742131), StringComparison.CurrentCultureIgnoreCase))
			{
				settings.IgnoredVoicesProfile = null;
				return;
			}
			// The first matching profile wins. With no match, the current setting is left as it
			// is.
			var ignoredProfile = settings.ignoredVoicesProfiles.FirstOrDefault(matcher.Matches);
			if (ignoredProfile != null)
			{
				settings.IgnoredVoicesProfile = ignoredProfile.Id;
			}
			return;
		}

		if (messageType == Module.p<string>(-651886047))
		{
			if (!HasKey(payload, Module.p<string>(-651886047)))
			{
				return;
			}
			var state = ToText(payload[Module.t<string>(2087628435)]);
			if (state == Module.r<string>(-1603407945))
			{
				if (!settings.SayEverything)
				{
					settings.SayEverything = true;
				}
			}
			else if (state == Module.p<string>(126593529))
			{
				// Say-everything can only be turned off while at least one speaking command
				// exists. With an empty list it stays on.
				if (settings.speakingCommands.Count != 0)
				{
					settings.SayEverything = false;
				}
			}
			return;
		}

		if (messageType == Module.r<string>(1711905599))
		{
			var user = ToText(payload[Module.q<string>(-1400746950)]);
			var voiceName = ToText(payload[Module.q<string>(1966988985)]);
			var text = ToText(payload[Module.t<string>(1456654994)]);
			var filter = HasKey(payload, Module.p<string>(-196708165)) && payload.Value<bool>(Module.q<string>(-227903207));
			// User, voice name and text are all required. If any is null or empty, the request is
			// dropped.
			if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(voiceName) || string.IsNullOrEmpty(text))
			{
				return;
			}
			// When filtering is requested and TryFilterBadWords returns true, the request is
			// dropped.
			if (filter && TryFilterBadWords(ref text))
			{
				return;
			}
			// An unknown profile name, or a profile for which GetRandomVoice returns null, drops
			// the request silently.
			var profile = profiles.FindProfileByName(voiceName);
			if (profile == null)
			{
				return;
			}
			var voice = profile.GetRandomVoice();
			if (voice == null)
			{
				return;
			}
			// The profile's audio device comes first and the global text-to-speech device second.
			var device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
			var request = new CompanionSpeechRequest
			{
				Voice = voice,
				User = user,
				Text = text
			};
			// Only VoiceNotFoundException is caught, then logged and reported with the voice and
			// user names. Other exceptions pass up to the event raiser.
			try
			{
				speechEngine.SpeakText(text, voice, device, request);
			}
			catch (VoiceNotFoundException)
			{
				LogDebug(string.Concat(voice.Name, Module.q<string>(-33708797), user));
				RaiseMessageReceived(Module.t<string>(-381717856), string.Concat(voice.Name, Module.r<string>(684513973), user));
			}
			return;
		}

		if (messageType == Module.q<string>(1799814406))
		{
			var setting = payload.Value<string>(Module.t<string>(-935363908));
			if (string.IsNullOrEmpty(setting))
			{
				return;
			}
			if (setting == Module.t<string>(-1216099190))
			{
				var sticky = payload.Value<bool>(Module.s<string>(98439510));
				settings.StickyRandomVoice = sticky;
				return;
			}
			// Besides the sticky-voice setting, only this one setting name is handled. Others are
			// ignored.
			if (setting != Module.p<string>(1551676493))
			{
				return;
			}
			var viewerName = payload.Value<string>(Module.t<string>(1228263626));
			var voiceName = payload.Value<string>(Module.s<string>(-180835276));
			if (string.IsNullOrEmpty(viewerName) || string.IsNullOrEmpty(voiceName))
			{
				return;
			}
			var viewer = cache.FindViewerByName(viewerName);
			if (viewer == null)
			{
				return;
			}
			// If no profile has this name, ?. sets the viewer's Voice to null, which clears any
			// earlier assignment.
			viewer.Voice = profiles.FindProfileByName(voiceName)?.Id;
			return;
		}

		if (messageType == Module.p<string>(-878922912))
		{
			var action = payload.Value<string>(Module.p<string>(156368188));
			var viewerName = payload.Value<string>(Module.q<string>(136505938));
			if (string.IsNullOrEmpty(action) || string.IsNullOrEmpty(viewerName))
			{
				return;
			}
			// Only this one action is handled.
			if (action != Module.p<string>(835664585))
			{
				return;
			}
			// The viewer lookup, profile changes and cache save run under syncRoot so they happen
			// as one step.
			lock (syncRoot)
			{
				var viewer = cache.FindViewerByName(viewerName);
				// A viewer without a LastVoice has nothing to save, so nothing changes.
				if (viewer != null && viewer.LastVoice != null)
				{
					// The profile name is built from a fixed prefix and the viewer's name. An
					// existing profile with that name is reused, and a new one is added only when
					// none exists.
					var profile = profiles.FindProfileByName(string.Concat(Module.s<string>(505865084), viewer.Name)) ?? profiles.AddProfile(string.Concat(Module.s<string>(505865084), viewer.Name));
					profiles.AddVoice(profile, viewer.LastVoice);
					viewer.Voice = profile.Id;
					RaiseMessageReceived(Module.s<string>(-840426545), string.Concat(Module.p<string>(625427774), viewer.Name, Module.r<string>(2142219829), profile.Name));
					// The cache is saved only after the viewer's Voice points at the updated
					// profile.
					cache.Save();
				}
			}
		}
	}
}
