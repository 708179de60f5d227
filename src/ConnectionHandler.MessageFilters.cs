using System;
using System.Collections.Generic;
using System.Linq;

public partial class ConnectionHandler
{

    private bool TryFilterBadWords(ref string message)
    {
        if (settings.BadWordFilter != UrlFilterMode.None)
        {
            List<string> messageWords = new List<string>();

            // Splits on single spaces only, so repeated spaces give empty entries, which are kept
            // and rejoined.
            string[] words = message.Split(' ');

            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];
                if (settings.badWords.Count > 0 && settings.badWords.Contains(word))
                {
                    // In YeetAll mode one banned word drops the whole message; otherwise only
                    // matching words are removed.
                    if (settings.BadWordFilter == UrlFilterMode.YeetAll)
                        return true;

                    continue;
                }

                messageWords.Add(word);
            }

            message = string.Join(" ", messageWords);
        }

        return false;
    }

    private void RemoveEmotesNamed(ref List<Emote> emotes, string name)
    {
        // ToList takes a copy, so removing from the same list while looping does not break
        // enumeration.
        foreach (var x in emotes.Where(x => x.Name == name).ToList())
            emotes.Remove(x);
    }

    /// <summary>
    /// Filter out any emotes
    /// We do this so we don't get charaters such as '7v' as a word and not have it emoted anymore due to the emotes being a seperate entity to the message
    /// </summary>
    private void ApplyEmoteFilters(List<Emote> currentEmotes, List<CheerEmote> cheerEmotes, ref string message)
    {
        List<Emote> foundEmotes = new List<Emote>();

        foundEmotes.AddRange(currentEmotes);

        // A source whose Ignore setting is off is taken out of the removal list, so its emotes
        // stay in the spoken text.
        if (!settings.IgnoreTwitchEmotes)
            RemoveEmotesNamed(ref foundEmotes, "Twitch");

        if (!settings.IgnoreBttvEmotes)
            RemoveEmotesNamed(ref foundEmotes, "BetterTTV");

        if (!settings.Ignore7TvEmotes)
            RemoveEmotesNamed(ref foundEmotes, "7TV");

        if (!settings.IgnoreFfzEmotes)
            RemoveEmotesNamed(ref foundEmotes, "FFZ");

        if (settings.IgnoreCheerEmotes)
            foundEmotes.AddRange(cheerEmotes);

        foundEmotes = foundEmotes.OrderByDescending(x => x.End).ToList();

        // After the descending sort, Last is the emote that ends earliest, so the first emote in
        // the message is kept.
        if (settings.AllowFirstEmote && foundEmotes.Count > 0)
        {
            var lastEmote = foundEmotes.Last();
            foundEmotes.Remove(lastEmote);
        }

        if (foundEmotes.Count == 0)
            return;

        if (settings.allowedEmotes.Count > 0)
            foundEmotes = foundEmotes.Where(IsNotAllowedEmote).ToList();

        // The foundEmotes are sorted by end position per emote in descending order to avoid the indexes being offset when replacing text in a string inverse would cause them to offset
        foreach (Emote emote in foundEmotes)
        {
            // End is inclusive, so Start 4 and End 7 gives 4 characters.
            int length = emote.End - emote.Start + 1;

            // Also removes the character after the emote, usually its separating space, unless the
            // emote ends the message.
            if (emote.End + 1 < message.Length)
                length++;

            // Only the end is trimmed, so the places of the emotes before this one still hold.
            message = message.Remove(emote.Start, length).TrimEnd();
        }
    }

    private bool ExceedsWordLimit(string message, out int wordCount)
    {
        wordCount = 0;

        // Zero or a negative limit turns the check off and reports a count of 0.
        if (settings.MaxWords <= 0)
            return false;

        wordCount = message.Split(' ').Length;

        return wordCount > settings.MaxWords;
    }
}
