/*
 * Routes each incoming chat message. It refreshes the subscriber set, resolves the sender to a
 * Viewer, then either speaks a cheer, runs a command, speaks through a custom voice command,
 * speaks the message, replies with NotAllowedText, or drops it. Cheers and commands are handled
 * before the Enabled check, so they still run when speaking is disabled. UpdateJoinedViewers
 * forwards non-empty join batches to UpdateViewersAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class ConnectionHandler
{
	private async void HandleChatMessage(ChatMessageEventArgs message)
	{
		ChatMessage context = message.GetChatMessage();
		// Membership is refreshed on every message, redemptions included, so the set follows the
		// latest status seen.
		if (context.IsSubscriber())
		{
			this.subscriberIds.Add(context.GetUserId().ToString());
		}
		else
		{
			this.subscriberIds.Remove(context.GetUserId().ToString());
		}
		if (context.IsRedemption())
		{
			return;
		}
		Viewer viewer = null;
		// Anonymous cheers get no viewer, so SpeakCheer can receive null here.
		if (!context.IsAnonymousCheer())
		{
			viewer = await this.GetViewerAsync(context.GetUserId(), context.GetLogin(), context.GetDisplayName(), context.GetRole(), null).ConfigureAwait(continueOnCapturedContext: false);
		}
		if (context.IsCheer())
		{
			this.SpeakCheer(viewer, message);
			return;
		}
		if (context.IsAnonymousCheer())
		{
			return;
		}
		string text = context.GetMessage().Trim();
		if (text.StartsWith(Module.q<string>(309000790)))
		{
			this.HandleCommand(viewer, text, !this.settings.SilenceCommandOutput);
			return;
		}
		if (!this.settings.Enabled)
		{
			return;
		}
		if (this.settings.customCommands.Commands.Count > 0 && text.StartsWith(Module.p<string>(1326453826)))
		{
			CommandMatcher matcher = new CommandMatcher();
			// The token is the first space-separated word, lowercased; a token of length 1 is not
			// looked up.
			matcher.Name = text.Split(new char[]
			{
				' '
			})[0].ToLowerInvariant();
			if (matcher.Name.Length > 1)
			{
				VoiceCommand command = this.settings.customCommands.Commands.FirstOrDefault(matcher.Matches);
				if (command != null)
				{
					if (!this.HasPermission(viewer))
					{
						return;
					}
					// When the command's voice is not found, the search falls back to the default
					// voice.
					var voice = this.profiles.FindVoice(command.Voice, new Guid?[]
					{
						this.settings.DefaultVoice
					});
					this.SpeakChatMessage(context, viewer, matcher.Name, voice, true);
					return;
				}
			}
		}
		if (viewer.Ignored)
		{
			return;
		}
		// With SayEverything off, forced viewers are spoken without the CanSpeak check, and others
		// need a listed speaking command as their first word.
		if (!this.settings.SayEverything)
		{
			if (viewer.Forced)
			{
				this.SpeakChatMessage(context, viewer, null, null, false);
				return;
			}
			if (!text.StartsWith(Module.r<string>(1131834286)))
			{
				return;
			}
			string word = text.Split(new char[]
			{
				' '
			})[0].ToLowerInvariant();
			if (!this.settings.speakingCommands.Contains(word))
			{
				return;
			}
			if (this.cache.CanSpeak(viewer))
			{
				this.SpeakChatMessage(context, viewer, word, null, false);
				return;
			}
			if (string.IsNullOrEmpty(this.settings.NotAllowedText))
			{
				return;
			}
			await this.chatClient.SendAsync(this.settings.NotAllowedText).ConfigureAwait(continueOnCapturedContext: false);
			return;
		}
		if (this.settings.IgnoreExclamation)
		{
			string firstChar = text.Substring(0, 1);
			// A reply starts with the parent name plus two characters, so the first character
			// after them is checked instead, and a reply with nothing after them is dropped.
			if (context.IsReply())
			{
				string rest = context.GetMessage().Substring(context.GetReplyParentName().Length + 2);
				if (string.IsNullOrEmpty(rest))
				{
					return;
				}
				firstChar = rest.Substring(0, 1);
			}
			if (this.settings.ignorePrefixes.Contains(firstChar))
			{
				return;
			}
		}
		if (this.cache.CanSpeak(viewer))
		{
			this.SpeakChatMessage(context, viewer, null, null, false);
			return;
		}
		if (string.IsNullOrEmpty(this.settings.NotAllowedText))
		{
			return;
		}
		await this.chatClient.SendAsync(this.settings.NotAllowedText).ConfigureAwait(continueOnCapturedContext: false);
	}

	private async void UpdateJoinedViewers(List<ChannelMember> pending)
	{
		// An empty batch returns without calling UpdateViewersAsync.
		if (pending.Count == 0)
		{
			return;
		}
		await this.UpdateViewersAsync(pending, true);
	}
}
