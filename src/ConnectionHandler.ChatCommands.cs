/*
 * Parses a chat command from a moderator or the broadcaster and runs one subcommand against the
 * shared settings, viewer cache, voice profiles and speech engine. The message is split on single
 * spaces: the first word is the command itself, the second chooses a case in one switch, and later
 * words are that case's arguments. Cases that change state do so first and then, only when reply
 * is true, queue a chat answer through Enqueue. With reply false the same changes happen silently,
 * and read-only cases do nothing. Wrong argument counts produce a usage line, while unknown values
 * and unknown subcommands mostly return without any answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Speaker.Enums;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
    /// <summary>
    /// Runs one subcommand for user, and reply only controls whether answers are queued to chat.
    /// Every case ends in a return, so at most one case runs and nothing follows the switch.
    /// </summary>
    private void HandleCommand(Viewer user, string message, bool reply = true)
    {
        // Roles are compared by their numeric value, so only moderators and the broadcaster may run
        // subcommands. Lower roles are dropped before anything is logged.
        if (user.Role < ViewerRole.Moderator)
        {
            return;
        }

        // Splitting on a single space keeps empty entries, so two spaces in a row shift later
        // arguments and affect the exact length checks below. For example "x mode  commands" gives
        // four parts and prints the usage line.
        var args = message.Split(' ');

        // The whole message is reported before the length check, so even a command with no
        // subcommand is logged.
        RaiseMessageReceived("Command", user.Display + ": " + message);

        // With only the command word there is no subcommand to choose, so nothing else happens and
        // no answer is sent.
        if (args.Length <= 1)
        {
            return;
        }

        // Subcommand names are matched case-sensitively, and a name that matches no case falls out
        // of the switch with no answer.
        switch (args[1])
        {
            case "ignore":
            {
                // Exactly four parts are needed: command, ignore, mode and user name.
                if (args.Length != 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: ignore <add|remove> <user>");
                    }

                    return;
                }

                var mode = args[2].Trim();
                var name = args[3].Trim();
                // An unknown name ends the command silently, even with reply on.
                var target = cache.FindViewerByName(name);

                if (target == null)
                {
                    return;
                }

                // Any mode other than add, in any letter case, clears the ignore flag, so remove
                // is never checked for the change itself.
                cache.SetIgnored(target, string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase));

                if (!reply)
                {
                    return;
                }

                // The answer compares mode exactly, so a mode such as ADD changes the flag but
                // sends no answer, and so does any other word.
                if (mode == "add")
                {
                    Enqueue("Now ignoring " + name + ".");
                }
                else if (mode == "remove")
                {
                    Enqueue("No longer ignoring " + name + ".");
                }

                return;
            }

            case "disable":
            case "off":
            {
                // Turning off clears pending items, stops the current speech and clears Enabled,
                // in that order. Enable later only sets Enabled back and restores none of the
                // dropped items.
                speechEngine.ClearQueue();
                speechEngine.Stop();
                settings.Enabled = false;

                if (reply)
                {
                    Enqueue("Text to speech disabled.");
                }

                return;
            }

            case "mode":
            {
                if (args.Length != 3)
                {
                    if (reply)
                    {
                        Enqueue("Usage: mode <everything|commands>");
                    }

                    return;
                }

                var mode = args[2].Trim();

                // Asking for everything while it is already on returns with no answer.
                if (mode == "everything")
                {
                    if (settings.SayEverything)
                    {
                        return;
                    }

                    settings.SayEverything = true;

                    if (reply)
                    {
                        Enqueue("Every message will be read.");
                    }

                    return;
                }

                // Any word other than everything or commands is ignored without an answer.
                if (mode != "commands")
                {
                    return;
                }

                // Switching to commands is refused while speakingCommands is empty, so
                // SayEverything keeps its value.
                if (settings.speakingCommands.Count == 0)
                {
                    if (reply)
                    {
                        Enqueue("There are no speaking commands.");
                    }

                    return;
                }

                // Unlike the everything branch, this one does not check the current value, so it
                // answers even when SayEverything was already false.
                settings.SayEverything = false;

                if (reply)
                {
                    Enqueue("Only speaking commands will be read.");
                }

                return;
            }

            case "status":
            {
                // Status only reads state, so with reply off there is nothing to do.
                if (!reply)
                {
                    return;
                }

                var device = speechEngine.DeviceName.Trim();
                var count = speechEngine.QueuedSpeechCount;
                // Verb and plural follow the count: 1 gives "There is 1 message queued on X.",
                // while 0 or 3 give "There are 0 messages..." and "There are 3 messages...".
                var verb = count == 1 ? "is" : "are";
                var plural = count == 1 ? "" : "s";

                Enqueue(string.Format("There {0} {1} message{2} queued on {3}.", new object[] { verb, count, plural, device }));
                return;
            }

            case "user":
            {
                if (args.Length != 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: user delete <id>");
                    }

                    return;
                }

                var action = args[2].Trim();
                var id = args[3].Trim();
                var found = cache.FindViewerById(id);

                // Only delete is acted on, and any other action returns with no answer. This case
                // never queues a reply, even on success.
                if (action != "delete")
                {
                    return;
                }

                cache.RemoveViewer(found);
                return;
            }

            case "pause":
            {
                // Pause does not touch the queue, unlike clear or off.
                speechEngine.Pause();

                if (reply)
                {
                    Enqueue("Text to speech paused.");
                }

                return;
            }

            case "enable":
            case "activate":
            {
                // This case calls nothing on the speech engine, and pause and resume are handled
                // by their own cases.
                settings.Enabled = true;

                if (reply)
                {
                    Enqueue("Text to speech enabled.");
                }

                return;
            }

            case "voice":
            {
                if (args.Length != 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: voice save <user>");
                    }

                    return;
                }

                var action = args[2].Trim();
                var name = args[3].Trim();

                // Only the save action is handled, and other words return silently without the
                // usage line.
                if (action != "save")
                {
                    return;
                }

                // The lookup, the profile change and the cache save run under syncRoot, so other
                // code that takes the same lock sees the viewer either before or after all of
                // these steps.
                lock (syncRoot)
                {
                    var target = cache.FindViewerByName(name);

                    if (target == null)
                    {
                        if (reply)
                        {
                            Enqueue("Could not find " + name);
                        }

                        return;
                    }

                    // A viewer whose LastVoice is null has no voice to copy, so the command ends
                    // with no answer.
                    if (target.LastVoice == null)
                    {
                        return;
                    }

                    // A new profile named after the viewer is created, the last voice is added to
                    // it, and then the viewer's Voice is pointed at the profile's Id.
                    var profile = profiles.AddProfile("Voice of " + target.Name);

                    profiles.AddVoice(profile, target.LastVoice);
                    target.Voice = profile.Id;

                    if (reply)
                    {
                        Enqueue(target.Display + " keeps the voice " + target.LastVoice.Name);
                    }

                    RaiseMessageReceived("Voice", "Saved the voice of " + name + " as " + profile.Name);

                    // The cache is saved last, after Voice has been set, so the stored record
                    // includes the new profile id.
                    cache.Save();
                }

                return;
            }

            case "commands":
            {
                if (!reply)
                {
                    return;
                }

                // Joins the Command text of each custom command with commas, and an empty list
                // gives "Commands: ".
                var commands = string.Join(", ", settings.customCommands.Commands.Select(c => c.Command));

                Enqueue("Commands: " + commands);
                return;
            }

            case "viewers":
            {
                if (!reply)
                {
                    return;
                }

                var viewers = cache.GetViewers();

                // Display names of all cached viewers are joined with commas into one message.
                Enqueue(string.Join(", ", viewers.Select(v => v.Display)) ?? "");
                return;
            }

            case "voices":
            {
                if (!reply)
                {
                    return;
                }

                // Voices are grouped by Provider, and each group becomes a pair of provider and
                // count. For example three voices of provider A and two of B give "3 A, 2 B" and a
                // total of 5, sent as "5 voices: 3 A, 2 B".
                var groups = speechEngine.VoiceOptions.GroupBy(v => v.Provider, v => v, (type, voices) => new VoiceCount<VoiceType, int>(type, voices.Count()));
                var summary = string.Join(", ", groups.Select(g => g.Value + " " + g.Key));
                // groups is a deferred query, so the Select above and this Sum each enumerate
                // VoiceOptions again.
                var total = groups.Sum(g => g.Value);

                Enqueue(string.Format("{0} voice{1}: {2}", total, total > 1 ? "s" : "", summary));
                return;
            }

            case "permission":
            {
                if (args.Length != 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: permission <role> <true|false>");
                    }

                    return;
                }

                var role = args[2].Trim();
                var value = args[3].Trim();

                // The value must be exactly lowercase true or false. This check is case-sensitive,
                // so True is refused here even though the comparison below ignores case.
                if (!new[] { "true", "false" }.Contains(value))
                {
                    if (reply)
                    {
                        Enqueue("Invalid value " + value + ", use true or false.");
                    }

                    return;
                }

                var grant = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                // Viewer is only a starting value: every path either assigns a role from the
                // switch or returns, and an unknown role name returns with no answer.
                var permission = UserRole.Viewer;

                switch (role)
                {
                    case "mod":
                        permission = UserRole.Moderator;
                        break;

                    case "sub":
                        permission = UserRole.Subscriber;
                        break;

                    case "vip":
                        permission = UserRole.Vip;
                        break;

                    case "regular":
                        permission = UserRole.Regular;
                        break;

                    case "viewer":
                        permission = UserRole.Viewer;
                        break;

                    default:
                        return;
                }

                // Permissions is combined as bit flags: granting ORs the role in and revoking
                // clears just that bit. For example, with Moderator and Subscriber set,
                // "permission sub false" leaves only Moderator.
                if (grant)
                {
                    settings.Permissions |= permission;
                }
                else
                {
                    settings.Permissions &= ~permission;
                }

                if (reply)
                {
                    Enqueue("Permission " + role + " set to " + value);
                }

                return;
            }

            case "resume":
            {
                // Resume is called whether or not the engine was paused, and the answer is sent
                // either way.
                speechEngine.Resume();

                if (reply)
                {
                    Enqueue("Text to speech resumed.");
                }

                return;
            }

            case "set":
            {
                // At least four parts are needed, and more are allowed, because a nickname may
                // contain spaces.
                if (args.Length < 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: set <randomvoice|nickname> <value>");
                    }

                    return;
                }

                var option = args[2].Trim();
                var value = args[3].Trim();

                if (option == "randomvoice")
                {
                    // Only true, in any letter case, turns the sticky random voice on; any other
                    // value turns it off, and the answer is the same either way.
                    settings.StickyRandomVoice = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);

                    if (reply)
                    {
                        Enqueue("Random sticky voice updated.");
                    }

                    return;
                }

                if (option != "nickname")
                {
                    return;
                }

                // For nickname the layout is "set nickname <user> <words>": args[3] is the user,
                // and everything from args[4] on is joined back with single spaces. For example "x
                // set nickname alice Big Al" sets the nickname to "Big Al", and with no words
                // after the user it becomes an empty string.
                var name = args[3].Trim();
                var nickname = string.Join(" ", args.Skip(4));
                var target = cache.FindViewerByName(name);

                if (target == null)
                {
                    if (reply)
                    {
                        Enqueue("Could not find that viewer.");
                    }

                    return;
                }

                cache.SetNickname(target, nickname);

                if (reply)
                {
                    Enqueue("Nickname updated.");
                }

                return;
            }

            case "mute":
            {
                if (args.Length != 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: mute <yes|no> <user>");
                    }

                    return;
                }

                var mode = args[2].Trim();
                var name = args[3].Trim();
                // The flag is set from mode: yes in any letter case mutes, and any other word
                // unmutes.
                var target = cache.FindViewerByName(name);

                if (target == null)
                {
                    return;
                }

                // When SetMuted returns false the command stops with no answer.
                if (!cache.SetMuted(target, string.Equals(mode, "yes", StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }

                if (!reply)
                {
                    return;
                }

                // As with ignore, the answer matches mode exactly, so only lowercase yes or no
                // gets a reply.
                if (mode == "yes")
                {
                    Enqueue(target.Display + " is muted.");
                    return;
                }

                if (mode == "no")
                {
                    Enqueue(target.Display + " is no longer muted.");
                }

                return;
            }

            case "clear":
            {
                // Clearing drops queued items but, unlike off, does not stop the current speech or
                // change Enabled.
                speechEngine.ClearQueue();

                if (reply)
                {
                    Enqueue("Queue cleared.");
                }

                return;
            }

            case "speak":
            {
                if (args.Length != 3)
                {
                    if (reply)
                    {
                        Enqueue("Usage: speak <on|off>");
                    }

                    return;
                }

                var option = args[2].Trim();

                // Both on and off return silently when events.Speak already has the requested
                // value, so a reply is only sent on a real change.
                if (option == "off")
                {
                    if (!settings.events.Speak)
                    {
                        return;
                    }

                    settings.events.Speak = false;

                    if (reply)
                    {
                        Enqueue("Events will no longer be spoken.");
                    }

                    return;
                }

                if (option != "on")
                {
                    return;
                }

                if (settings.events.Speak)
                {
                    return;
                }

                settings.events.Speak = true;

                if (reply)
                {
                    Enqueue("Events will be spoken.");
                }

                return;
            }

            case "skip":
            {
                // When IsAvailable is false the answer says nothing is being said. Otherwise only
                // the current item is stopped, the queue is kept and no answer is sent.
                if (!speechEngine.IsAvailable)
                {
                    if (reply)
                    {
                        Enqueue("Nothing is being said.");
                    }

                    return;
                }

                speechEngine.Stop();
                return;
            }

            case "profile":
            {
                // With no action word the current ignored voices profile is reported, found by
                // matching its Id against IgnoredVoicesProfile. A null or unmatched id gives the
                // not-set answer.
                if (args.Length == 2)
                {
                    if (!reply)
                    {
                        return;
                    }

                    var current = settings.ignoredVoicesProfiles.FirstOrDefault(p => p.Id == settings.IgnoredVoicesProfile);

                    if (current == null)
                    {
                        Enqueue("No ignored voices profile is set.");
                        return;
                    }

                    Enqueue("Ignored voices profile: " + current.Name);
                    return;
                }

                var action = args[2].Trim();

                if (action == "list")
                {
                    // Names are collected even with reply off, but nothing is done with them then.
                    var names = new List<string>();

                    names.AddRange(settings.ignoredVoicesProfiles.Select(p => p.Name));

                    if (reply)
                    {
                        Enqueue("Profiles: " + string.Join(", ", names));
                    }

                    return;
                }

                if (action == "clear")
                {
                    // Clearing stores null, which the two-part form above reports as no profile
                    // set.
                    settings.IgnoredVoicesProfile = null;

                    if (reply)
                    {
                        Enqueue("Ignored voices profile cleared.");
                    }

                    return;
                }

                // Any action other than list, clear or set is ignored. Only set checks for exactly
                // four parts, so a profile name containing spaces gives the usage line.
                if (action != "set")
                {
                    return;
                }

                if (args.Length != 4)
                {
                    if (reply)
                    {
                        Enqueue("Usage: profile set <name>");
                    }

                    return;
                }

                var profileName = args[3].Trim();
                // Names match ignoring case, and the first match wins if two profiles share a
                // name. The profile's Id, not its name, is what gets stored.
                var profile = settings.ignoredVoicesProfiles.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));

                if (profile == null)
                {
                    if (reply)
                    {
                        Enqueue("That profile does not exist.");
                    }

                    return;
                }

                settings.IgnoredVoicesProfile = profile.Id;

                if (reply)
                {
                    Enqueue("Ignored voices profile set to " + profile.Name + ".");
                }

                return;
            }

            case "version":
            case "about":
            {
                if (!reply)
                {
                    return;
                }

                // The executing assembly's version is formatted by Version.ToString into
                // dot-separated parts.
                var version = Assembly.GetExecutingAssembly().GetName().Version;

                Enqueue(string.Format("Version {0}", version));
                return;
            }
        }
    }
}
