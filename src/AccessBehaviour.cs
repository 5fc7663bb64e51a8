using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnfairFlipsAccess
{
    // The keyboard driver. The mod polls Input.GetKeyDown every frame and
    // resolves the game's objects live.
    //
    // Navigation runs over the mod's own screens (WindowlessHost and its
    // screens), rooted at the coin screen.
    internal sealed class AccessBehaviour : MonoBehaviour
    {
        private Windowless.WindowlessHost _host;
        private Windowless.WindowlessCoinScreen _coinScreen;

        // Orientation -- the title, the row count and the current row. Spoken
        // on the first navigation keypress instead of that key's own action.
        private bool _oriented;

        /// <summary>
        /// Time before which Resolve is not retried; Pump pushes it one second ahead after each
        /// attempt while the game is unbound.
        /// </summary>
        private float _nextResolveAttempt;

        // The live behaviour, for OnSceneChanged.
        private static AccessBehaviour _instance;

        /// <summary>
        /// Builds the screen host once per behaviour, with the coin screen as the root that
        /// Backspace cannot pop past.
        /// </summary>
        private void Awake()
        {
            _host = new Windowless.WindowlessHost();
            _coinScreen = new Windowless.WindowlessCoinScreen(_host);
            _host.SetRoot(_coinScreen);
            _instance = this;
            ModLog.Info("AccessBehaviour attached.");
        }

        private void Update()
        {
            try { Pump(); }
            catch (Exception e) { ModLog.Error("Update", e); }
        }

        /// <summary>
        /// Order matters: binding comes first so the coin poll, the message poll and the key
        /// handlers all see this frame's resolved objects, and focus is cleared before keys are
        /// read.
        /// </summary>
        private void Pump()
        {
            if (!GameBinding.Ready && Time.realtimeSinceStartup >= _nextResolveAttempt)
            {
                // Resolve is retried at most once a second of real time, so an unloaded game is
                // not searched with FindObjectOfType every frame.
                _nextResolveAttempt = Time.realtimeSinceStartup + 1.0f;
                GameBinding.Resolve();
            }

            Windowless.CoinSim.Poll();
            MessageWatcher.Tick();
            SuppressUnityUiFocus();

            HandleKeys();
        }

        // Keeps Unity UI from holding a selected object, so the mod's keys are
        // not also acted on by a focused game button. This is a no-op once the
        // selection is already clear.
        private static void SuppressUnityUiFocus()
        {
            try
            {
                EventSystem es = EventSystem.current;
                if (es != null && es.currentSelectedGameObject != null)
                    es.SetSelectedGameObject(null);
            }
            catch (Exception e) { ModLog.Error("SuppressUnityUiFocus", e); }
        }

        /// <summary>
        /// Only one key is acted on per frame; each branch returns, so pressing two keys at once
        /// runs the first one listed here.
        /// </summary>
        private void HandleKeys()
        {
            // Mod keys first; they work even when no screen is active.
            if (Input.GetKeyDown(KeyCode.H)) { SpeakHelp(); return; }
            if (Input.GetKeyDown(KeyCode.S)) { Speech.Say(_coinScreen.StatusLine(), interrupt: true); return; }

            // Numbers 1..9 (top row and numpad) are reserved for quick facts.
            for (int n = 1; n <= 9; n++)
            {
                // Alpha1..Alpha9 and Keypad1..Keypad9 are contiguous in KeyCode, so Alpha0 + n and
                // Keypad0 + n give the digit n on either row.
                if (Input.GetKeyDown(KeyCode.Alpha0 + n) ||
                    Input.GetKeyDown(KeyCode.Keypad0 + n))
                {
                    // Digits QuickFacts does not handle (8 and 9) fall through so later keys in
                    // the same frame can still act.
                    if (QuickFacts.Handle(n)) return;
                }
            }

            if (Input.GetKeyDown(KeyCode.R)) { Speech.Repeat(); return; }
            if (Input.GetKeyDown(KeyCode.LeftBracket)) { Speech.HistoryWalk(1); return; }
            if (Input.GetKeyDown(KeyCode.RightBracket)) { Speech.HistoryWalk(-1); return; }

            // A null Active screen means no navigation keys apply; the mod keys above have already
            // been checked.
            Windowless.WindowlessScreen s = _host.Active;
            if (s == null) return;

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // The first navigation key of a scene speaks orientation instead, so the move is
                // not applied on that press.
                if (Orient(s)) return;
                // Refresh before moving so the row count and positions reflect the live game, not
                // the last read.
                s.Refresh();
                if (s.Move(-1)) s.SpeakCurrent();
                else Speech.Say("Top.", interrupt: true);
                return;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (Orient(s)) return;
                s.Refresh();
                if (s.Move(1)) s.SpeakCurrent();
                else Speech.Say("Bottom.", interrupt: true);
                return;
            }
            // Right jumps to the next section, Left to the previous one.
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (Orient(s)) return;
                s.Refresh();
                if (s.JumpGroup(1)) s.SpeakCurrent();
                else Speech.Say("Last section.", interrupt: true);
                return;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                if (Orient(s)) return;
                s.Refresh();
                if (s.JumpGroup(-1)) s.SpeakCurrent();
                else Speech.Say("First section.", interrupt: true);
                return;
            }
            if (Input.GetKeyDown(KeyCode.Home))
            {
                if (Orient(s)) return;
                s.Refresh();
                s.MoveTo(0);
                s.SpeakCurrent();
                return;
            }
            if (Input.GetKeyDown(KeyCode.End))
            {
                if (Orient(s)) return;
                s.Refresh();
                // With an empty screen this passes -1; MoveTo has to tolerate that.
                s.MoveTo(s.Count - 1);
                s.SpeakCurrent();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (Orient(s)) return;
                // No Refresh before Activate, so the row acted on is the one
                // the user heard.
                s.Activate();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Backspace skips orientation, so going back works even before the first
                // navigation key.
                if (!_host.Pop()) Speech.Say("You are on the main screen. Nothing to go back to.", interrupt: true);
                return;
            }
            if (Input.GetKeyDown(KeyCode.I))
            {
                if (Orient(s)) return;
                s.Refresh();
                s.SpeakDetail();
                return;
            }
            if (Input.GetKeyDown(KeyCode.A))
            {
                if (Orient(s)) return;
                s.Refresh();
                s.SpeakAll();
                return;
            }
        }

        // --- Orientation ----------------------------------------------------

        private bool Orient(Windowless.WindowlessScreen s)
        {
            // Orientation happens once per scene; OnSceneChanged clears the flag to allow it
            // again.
            if (_oriented) return false;
            _oriented = true;
            s.Refresh();
            // The opening section announcement is said when the user asks for
            // it, not when the screen comes into existence.
            s.ResetGroupAnnounce();

            // Speak the title and the row count, then the row already selected.
            Speech.Say(s.Title + ", " + s.Count + (s.Count == 1 ? " row." : " rows."), interrupt: true);
            // interrupt false queues the row after the title line rather than cutting it off.
            s.SpeakCurrent(interrupt: false);
            return true;
        }

        // --- Scene changes --------------------------------------------------

        public static void OnSceneChanged()
        {
            // No live behaviour, for example after OnDestroy, means there is no screen state to
            // drop.
            if (_instance == null) return;
            // Drop the previous scene's screen state and orient again on the
            // next navigation key.
            _instance._host.Reset();
            _instance._oriented = false;
        }

        // --- Help -----------------------------------------------------------

        public static void SpeakHelp()
        {
            Speech.Say(
                "Unfair Flips Access keys. " +
                "Space flips the coin — that is the game's own key, and the mod reads the result when the coin lands. " +
                "Up and down arrows move through the screen, which is always live. " +
                "Enter runs the row you are on: the flip, an upgrade, a setting. " +
                "Backspace goes back out of the upgrades or the settings. " +
                "To buy an upgrade: down arrow to Upgrades, Enter, pick one, Enter. " +
                "Left and right arrows jump between sections. " +
                "I reads the detail for the current row. A reads the whole screen. Home and End jump to the first and last row. " +
                "S for a one line status. " + QuickFacts.HelpLine() +
                " R repeats the last thing said. Left and right square brackets walk the speech history. H repeats this list. There are no function keys.",
                interrupt: true);
        }

        // --- Teardown -------------------------------------------------------

        private void OnDestroy()
        {
            // Clears the coin poll state so a later behaviour does not start from this one's last
            // flip.
            Windowless.CoinSim.Reset();
            // Only the live instance clears the static, so destroying an older copy cannot unhook
            // a newer one.
            if (_instance == this) _instance = null;
            ModLog.Info("AccessBehaviour destroyed.");
        }
    }
}
