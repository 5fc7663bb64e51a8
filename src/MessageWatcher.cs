using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace UnfairFlipsAccess
{
    // Speaks new game messages exactly once.
    //
    // MessageManager.GetVisibleMessages() is polled on an interval, and new
    // messages are found by comparing the cleaned text with the previous poll.
    internal static class MessageWatcher
    {
        private static List<string> _lastVisible = new List<string>();
        private static float _nextPoll;
        private static bool _primed;

        /// <summary>
        /// Messages are compared four times a second at most, in real time, so a paused timescale
        /// does not stop them.
        /// </summary>
        private const float PollSeconds = 0.25f;

        public static void Reset()
        {
            _lastVisible = new List<string>();
            _nextPoll = 0f;
            _primed = false;
        }

        // Called from AccessBehaviour.Update.
        public static void Tick()
        {
            // Nothing is polled before binding, and priming waits too, so startup messages are
            // recorded only once the game is found.
            if (!GameBinding.Ready) return;
            float now = Time.realtimeSinceStartup;
            if (now < _nextPoll) return;
            _nextPoll = now + PollSeconds;

            try
            {
                string[] visible = GameBinding.VisibleMessages();
                List<string> current = new List<string>();
                if (visible != null)
                {
                    foreach (string v in visible)
                    {
                        if (string.IsNullOrEmpty(v)) continue;
                        string clean = Strip(v);
                        // Flip result cards are not news; everything else is.
                        if (clean.Length == 0 || IsFlipResultCard(clean)) continue;
                        current.Add(clean);
                    }
                }

                if (!_primed)
                {
                    // Messages already on screen when the plugin attaches are
                    // startup state, not news. Record them WITHOUT speaking.
                    _primed = true;
                    // The first poll after each Reset is silent; scene loads therefore never
                    // replay messages already showing.
                    _lastVisible = current;
                    return;
                }

                for (int i = 0; i < current.Count; i++)
                {
                    // Comparison is by text only: a message repeated while the same text is still
                    // showing is not spoken again, and duplicates within one poll are each spoken.
                    if (!_lastVisible.Contains(current[i]))
                    {
                        Speech.Say(current[i], interrupt: false);
                        ModLog.Info("message: " + current[i]);
                    }
                }
                _lastVisible = current;
            }
            catch (Exception e) { ModLog.Error("MessageWatcher.Tick", e); }
        }

        // True for the game's own flip-result cards: TAILS, or HEADS followed
        // only by exclamation marks. Any other text after HEADS is a real
        // message and is spoken.
        private static bool IsFlipResultCard(string clean)
        {
            if (clean == "TAILS") return true;
            if (!clean.StartsWith("HEADS", StringComparison.Ordinal)) return false;
            // Index 5 is just past "HEADS"; plain "HEADS" with nothing after also counts as a
            // card.
            for (int i = 5; i < clean.Length; i++)
                if (clean[i] != '!') return false;
            return true;
        }

        // The game writes its messages as Unity rich text, such as
        // "<color=#FF0000>NOT</color> FOR HEADS". Tags are removed and
        // whitespace collapsed here, so neither the announcements nor the
        // speech history carry them.
        internal static string Strip(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;

            StringBuilder raw = new StringBuilder(s.Length);
            bool inTag = false;
            foreach (char c in s)
            {
                // A literal '<' with no closing '>' hides the rest of the text.
                if (c == '<') inTag = true;
                else if (c == '>') inTag = false;
                else if (!inTag) raw.Append(c);
            }

            StringBuilder sb = new StringBuilder(raw.Length);
            bool lastSpace = false;
            foreach (char c in raw.ToString())
            {
                if (char.IsWhiteSpace(c))
                {
                    // No space before the first kept character; the final Trim drops a trailing
                    // one.
                    if (!lastSpace && sb.Length > 0) sb.Append(' ');
                    lastSpace = true;
                }
                else
                {
                    sb.Append(c);
                    lastSpace = false;
                }
            }
            return sb.ToString().Trim();
        }
    }
}
