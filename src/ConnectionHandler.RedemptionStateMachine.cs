/*
 * Handles one channel point redemption as a resumable async state machine. MoveNext looks up the
 * viewer and raises a message describing the redemption. When speaking channel point events is
 * enabled, it also records the redemption and matches the reward against the configured ones. If
 * no configured reward matches, it fetches the reward and registers it, then hands it to
 * SpeakReward. SpeakReward picks one of three speech paths, resolves a voice profile, engine and
 * device, and calls the speech engine. State, the two saved awaiters, context, viewer and
 * spokenName live in fields so they survive suspension, and both exits clear them before
 * completing Builder.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Twitch.Common.Enums;

using TwitchSpeaker.Enums;

public partial class ConnectionHandler
{
    private partial struct RedemptionStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// State -1 means running or not yet started, 0 means
        /// suspended on the viewer lookup, 1 means suspended on the reward fetch, and -2 means
        /// finished. Each resume re-enters here, so a field that must outlive an await has to be a
        /// field, not a local.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            // State and Owner are copied into locals on every resume, and every later change to
            // state is written to both the local and the field.
            int state = State;
            ConnectionHandler owner = Owner;
            try
            {
                var viewerAwaiter = default(ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter);
                var fetchAwaiter = default(ConfiguredTaskAwaitable<CustomReward>.ConfiguredTaskAwaiter);
                // rewardFetched means fetchAwaiter holds a finished reward fetch, so the block at
                // the end builds and registers a reward from it.
                bool rewardFetched = false;
                ChannelPointReward reward = null;

                if (state == 0)
                {
                    viewerAwaiter = viewerLookupAwaiter;
                    // The saved awaiter is moved into the local and its field reset to default,
                    // and state -1 marks the machine as running again.
                    viewerLookupAwaiter = default(ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter);
                    State = state = -1;
                }
                else if (state == 1)
                {
                    fetchAwaiter = responseAwaiter;
                    responseAwaiter = default(ConfiguredTaskAwaitable<CustomReward>.ConfiguredTaskAwaiter);
                    State = state = -1;
                    // Resuming from state 1 skips the viewer block, because viewer and spokenName
                    // were already set before this second suspension.
                    rewardFetched = true;
                }
                else
                {
                    // First entry. The redemption and owner are copied into a RedemptionLookup
                    // because its IsSameReward and FetchRewardAsync are passed as delegates and need
                    // that data after the method has suspended.
                    context = new RedemptionLookup();
                    context.owner = Owner;
                    context.redemption = Redemption;

                    string userId = GetUserId(context.redemption);
                    viewerAwaiter = owner.GetViewerAsync(userId, GetUserLogin(context.redemption), GetUserName(context.redemption), default(ViewerRole), null)
                        .ConfigureAwait(false)
                        .GetAwaiter();
                    // When the lookup has already completed, execution falls straight through
                    // without suspending.
                    if (!viewerAwaiter.IsCompleted)
                    {
                        State = state = 0;
                        // The awaiter is saved to a field before returning, because the local is
                        // gone when MoveNext is re-entered.
                        viewerLookupAwaiter = viewerAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref viewerAwaiter, ref this);
                        return;
                    }
                }

                // Skipped when resuming after the reward fetch.
                if (!rewardFetched)
                {
                    // viewer and spokenName are fields, not locals, because SpeakReward reads them after
                    // a possible second suspension.
                    viewer = viewerAwaiter.GetResult();
                    spokenName = owner.GetDisplayName(viewer);

                    // This message is raised for every redemption, before any settings are
                    // checked.
                    owner.RaiseMessageReceived(Module.p<string>(1162081682),
                        FormatText(Module.t<string>(-1247866747), viewer.Display,
                            GetRewardTitle(GetReward(context.redemption)),
                            GetRewardCost(GetReward(context.redemption))));

                    // All three flags must be true; otherwise reward stays null, nothing is
                    // recorded and nothing is spoken.
                    if (owner.settings.Enabled && owner.settings.events.Speak && owner.settings.events.ChannelPoints)
                    {
                        // context.IsSameReward is the predicate, so reward is the first configured
                        // reward it accepts, or null.
                        reward = owner.settings.channelPoints.Rewards.FirstOrDefault(context.IsSameReward);
                        // The redemption is recorded before knowing whether the reward is known or
                        // ignored, so ignored and newly fetched rewards are recorded too.
                        owner.redemptionStore.Redeem(viewer,
                            GetRedemptionId(context.redemption),
                            GetRewardId(GetReward(context.redemption)),
                            GetRewardTitle(GetReward(context.redemption)),
                            GetRewardCost(GetReward(context.redemption)));

                        if (reward == null)
                        {
                            // An unmatched reward is fetched through owner.ExecuteAsync, using
                            // context.FetchRewardAsync, which reads the redemption from context.
                            fetchAwaiter = owner.ExecuteAsync<CustomReward>(context.FetchRewardAsync)
                                .ConfigureAwait(false)
                                .GetAwaiter();
                            if (!fetchAwaiter.IsCompleted)
                            {
                                State = state = 1;
                                responseAwaiter = fetchAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref fetchAwaiter, ref this);
                                return;
                            }
                            // The fetch completed synchronously, so the flag is set and the result
                            // is read below without suspending.
                            rewardFetched = true;
                        }
                    }
                }

                if (rewardFetched)
                {
                    CustomReward response = fetchAwaiter.GetResult();
                    // The new reward gets Ignored false, SayInput false and an empty Voice, so it
                    // passes the check before SpeakReward straight away.
                    reward = new ChannelPointReward
                    {
                        Id = GetId(response),
                        Name = GetName(response),
                        Cost = GetCost(response),
                        UserInput = HasUserInput(response),
                        Ignored = false,
                        SayInput = false,
                        Voice = Guid.Empty
                    };

                    // The reward is added to the configured list and the settings are saved before
                    // RewardAdded subscribers are notified.
                    owner.settings.channelPoints.Rewards.Add(reward);
                    owner.settings.Save();
                    owner.RewardAdded?.Invoke(owner, reward);
                }

                // A configured reward marked Ignored is recorded but never spoken.
                if (reward != null && !reward.Ignored)
                {
                    SpeakReward(owner, reward);
                }
            }
            catch (Exception ex)
            {
                // On any exception, the same cleanup as the success path runs, and then the task
                // is faulted instead of completed.
                State = -2;
                context = null;
                viewer = null;
                spokenName = null;
                Builder.SetException(ex);
                return;
            }

            State = -2;
            context = null;
            viewer = null;
            spokenName = null;
            Builder.SetResult();
        }

        /// <summary>
        /// Paths are tried in order. The generic path runs when the reward has no messages and
        /// SpeakGeneric is on; otherwise the viewer's input is spoken when SayInput is set;
        /// otherwise a configured line is spoken when HasMessages. If none applies, nothing is
        /// spoken. Each path silently returns when no profile or engine is found.
        /// </summary>
        private void SpeakReward(ConnectionHandler owner, ChannelPointReward reward)
        {
            var redemption = context.redemption;

            // Because the generic path is checked first, a reward with SayInput but no messages
            // speaks the generic text whenever SpeakGeneric is on.
            if (!reward.HasMessages && owner.settings.channelPoints.SpeakGeneric)
            {
                var item = new RewardRedemptionPayload<int, string, string, string>(
                    GetRewardCost(GetReward(redemption)),
                    GetUserName(redemption),
                    GetRewardTitle(GetReward(redemption)),
                    GetUserInput(redemption));
                // The template is a random ChannelPoints event string, filled from the payload of
                // cost, user name, title and user input.
                string text = TemplateFormatter.Format(owner.settings.events.GetRandomEventString(EventString.ChannelPoints), new object[] { item });

                // The generic path ignores reward.Voice; it asks for the events voice, with
                // DefaultVoice passed in the fallback array.
                VoiceProfile voice = owner.profiles.FindProfile(owner.settings.events.Voice, new Guid?[] { owner.settings.DefaultVoice });
                if (voice == null)
                {
                    return;
                }

                VoiceSettings engine = voice.GetRandomVoice();
                if (engine == null)
                {
                    return;
                }

                // The device is chosen by FirstNonEmptyGuid from the profile's AudioDevice and the
                // text-to-speech DeviceGuid setting, in that order.
                Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(voice.AudioDevice, owner.settings.textToSpeech.DeviceGuid);
                var logContext = new AlertContext
                {
                    Source = Module.r<string>(-437377933),
                    Redemption = redemption,
                    Engine = engine,
                    Text = text
                };

                try
                {
                    // Only VoiceNotFoundException is caught here, and it is logged and reported as
                    // a message; any other exception propagates to MoveNext's catch and faults the
                    // task.
                    owner.speechEngine.SpeakText(text, engine, device, logContext);
                }
                catch (VoiceNotFoundException)
                {
                    LogDebug(JoinStrings(new string[] { engine.Name, Module.q<string>(2032087659), reward.Name, Module.s<string>(-1393295213), viewer.Display }));
                    owner.RaiseMessageReceived(Module.q<string>(1285788472),
                        JoinStrings(new string[] { engine.Name, Module.p<string>(172655249), reward.Name, Module.t<string>(1176613332), viewer.Display }));
                }
                return;
            }

            if (reward.SayInput)
            {
                // An empty input makes this path speak nothing, and no other path is tried.
                if (IsEmpty(GetUserInput(redemption)))
                {
                    return;
                }

                string input = GetUserInput(redemption);
                // reward.Voice is asked for first, with the events voice and then DefaultVoice in
                // the fallback array.
                VoiceProfile voice = owner.profiles.FindProfile(reward.Voice, new Guid?[] { owner.settings.events.Voice, owner.settings.DefaultVoice });
                if (voice == null)
                {
                    return;
                }

                VoiceSettings engine = voice.GetRandomVoice();
                if (engine == null)
                {
                    return;
                }

                Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(voice.AudioDevice, owner.settings.textToSpeech.DeviceGuid);
                var logContext = new AlertContext
                {
                    Source = Concatenate(Module.q<string>(934641563), reward.Name),
                    Redemption = redemption,
                    Engine = engine,
                    Text = input
                };

                try
                {
                    // The raw user input is spoken as is, with no template applied.
                    owner.speechEngine.SpeakText(input, engine, device, logContext);
                }
                catch (VoiceNotFoundException)
                {
                    LogDebug(JoinStrings(new string[] { engine.Name, Module.r<string>(1644217949), reward.Name, Module.r<string>(-652535048), viewer.Display }));
                    owner.RaiseMessageReceived(Module.r<string>(-1638714972),
                        JoinStrings(new string[] { engine.Name, Module.s<string>(-1351232736), reward.Name, Module.q<string>(-333019268), viewer.Display }));
                }
                return;
            }

            // Reached only when SayInput is false and either the reward has messages or
            // SpeakGeneric is off.
            if (reward.HasMessages)
            {
                // Unlike the generic path, which passes GetUserName, this path passes spokenName (the
                // name from GetDisplayName) to the template.
                var item = new RewardRedemptionPayload<int, string, string, string>(
                    GetRewardCost(GetReward(redemption)),
                    spokenName,
                    GetRewardTitle(GetReward(redemption)),
                    GetUserInput(redemption));
                // reward.PickLine supplies the template, so each configured reward speaks its own
                // lines.
                string text = TemplateFormatter.Format(reward.PickLine(), new object[] { item });

                // Voice resolution matches the SayInput path: reward.Voice first, then the events
                // voice and DefaultVoice.
                VoiceProfile voice = owner.profiles.FindProfile(reward.Voice, new Guid?[] { owner.settings.events.Voice, owner.settings.DefaultVoice });
                if (voice == null)
                {
                    return;
                }

                VoiceSettings engine = voice.GetRandomVoice();
                if (engine == null)
                {
                    return;
                }

                Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(voice.AudioDevice, owner.settings.textToSpeech.DeviceGuid);
                var logContext = new AlertContext
                {
                    Source = Concatenate(Module.p<string>(1896194849), reward.Name),
                    Redemption = redemption,
                    Engine = engine,
                    Text = text
                };

                try
                {
                    owner.speechEngine.SpeakText(text, engine, device, logContext);
                }
                catch (VoiceNotFoundException)
                {
                    LogDebug(JoinStrings(new string[] { engine.Name, Module.p<string>(172655249), reward.Name, Module.q<string>(-333019268), viewer.Display }));
                    owner.RaiseMessageReceived(Module.q<string>(1285788472),
                        JoinStrings(new string[] { engine.Name, Module.s<string>(-1351232736), reward.Name, Module.r<string>(-652535048), viewer.Display }));
                }
            }
        }

        /// <summary>
        /// Forwards to Builder, which needs a reference to the boxed machine when the struct is
        /// moved to the heap on its first suspension.
        /// </summary>
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        /// <summary>
        /// Shared by MoveNext to pass the redeeming user's id to the viewer lookup.
        /// </summary>
        internal static string GetUserId(RedemptionAddedEvent redemption)
        {
            return redemption.GetUserId();
        }
    }
}
