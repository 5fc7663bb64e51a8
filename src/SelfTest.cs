/*
 * Checks that each game type and member the mod relies on can be found by reflection, then writes
 * a log report and speaks a verdict; it also holds the Tolk-backed speech output the rest of the
 * mod talks through. RunAndSpeak groups the Check table by type, resolves each type once, probes
 * each member by name, and sorts misses into required and optional lists that decide the spoken
 * result and the return value. Speech keeps shared static state: whether Tolk loaded, the last
 * spoken line, and a newest-first history with a walk cursor. Init must run before Say can reach
 * Tolk, and Shutdown returns speech to log-only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace UnfairFlipsAccess
{
    // Verifies every game member this mod depends on still exists after a game
    // update. Members are reached by name and signature, so a renamed or
    // retyped member only breaks the one feature that uses it. The result is
    // logged and spoken.
    internal static class SelfTest
    {
        /// <summary>
        /// Covers public and non-public, instance and static members, so a probe finds a member
        /// whatever its access level and whether or not it is static.
        /// </summary>
        private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic
                                       | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// One row of the table: a type name, a member name, which reflection lookup to use, and
        /// whether a miss fails the whole test or only produces a warning.
        /// </summary>
        private sealed class Check
        {
            public string Type, Member;
            /// <summary>
            /// Any value other than 'F' is probed as a method.
            /// </summary>
            public char Kind;           // 'F' field, 'M' method
            /// <summary>
            /// Defaults to true in the constructor; a missing member with this set false still lets
            /// RunAndSpeak return true.
            /// </summary>
            public bool Required;
            public Check(string t, string m, char k, bool required = true)
            { Type = t; Member = m; Kind = k; Required = required; }
        }

        // Every source location the mod reads or calls, grouped loosely by the
        // accessible that uses it.
        private static readonly Check[] Checks = new Check[]
        {
            new Check("CoinFlip", "DoFlip", 'M'),
            new Check("CoinFlip", "GetHeadsStreak", 'M'),
            new Check("CoinFlip", "GetNumFlips", 'M'),
            new Check("CoinFlip", "flipHeadsChance", 'F'),
            new Check("CoinFlip", "baseFlipWorthInCents", 'F'),
            new Check("CoinFlip", "flipComboMultiplier", 'F'),
            new Check("CoinFlip", "flipDuration", 'F'),
            new Check("CoinFlip", "flippedThisSession", 'F'),
            new Check("CoinFlip", "metaManager", 'F'),
            new Check("CoinFlip", "isFlipping", 'F'),
            new Check("CoinFlip", "prevWasHeads", 'F'),
            new Check("CoinFlip", "flipBlocked", 'F'),
            new Check("CoinFlip", "currentCoin", 'F'),
            new Check("CoinFlip", "headsComboNum", 'F'),
            new Check("CoinFlip", "numFlips", 'F'),

            new Check("PlayerMoney", "moneyInCents", 'F'),

            new Check("PanelManager", "GetCurrentArrangement", 'M'),
            new Check("PanelManager", "SetPanelArrangement", 'M', required: false),

            new Check("MessageManager", "GetVisibleMessages", 'M'),
            new Check("MessageManager", "ShowMessage", 'M', required: false),

            new Check("MetaManager", "SaveGame", 'M'),
            new Check("MetaManager", "shopButtons", 'F', required: false),
            new Check("MetaManager", "ResetGame", 'M', required: false),
            new Check("ShopButton", "Buy", 'M', required: false),
            new Check("ShopButton", "GetShopLevel", 'M'),
            new Check("ShopButton", "costs", 'F'),
            new Check("ShopButton", "upgradeLevel", 'F', required: false),
            new Check("ShopButton", "upgradeType", 'F', required: false),
            new Check("ShopButton", "purchaseText", 'F'),
            new Check("ShopButton", "allOutText", 'F', required: false),
            new Check("ShopButton", "button", 'F'),
            new Check("CoinFlip", "UnlockCheevo", 'M'),

            new Check("MetaManager", "WipeGame", 'M'),

            new Check("AudioButton", "Click", 'M'),
            new Check("AudioButton", "audioEnabled", 'F'),
            new Check("QuitButton", "Click", 'M'),
        };

        /// <summary>
        /// Returns false when the game assembly cannot be reached or any required member is
        /// missing, and true otherwise, even when optional members or the scene binding are absent.
        /// Every outcome is spoken with interrupt set, so it cuts off whatever was being read.
        /// </summary>
        public static bool RunAndSpeak()
        {
            var missingRequired = new List<string>();
            var missingOptional = new List<string>();
            var log = new StringBuilder();
            log.AppendLine("---- SelfTest ----");

            Assembly asm = null;
            // Any failure to reach the assembly that holds CoinFlip ends the test at once with
            // false, before any member is probed.
            try { asm = typeof(CoinFlip).Assembly; }
            catch (Exception ex)
            {
                ModLog.Error("SelfTest: cannot reach Assembly-CSharp", ex);
                Speech.Say("Self test failed. The mod cannot see the game's code at all."
                    + " The game has probably been updated.", true);
                return false;
            }
            log.AppendLine("assembly: " + asm.FullName);

            // Group checks by type so each type is resolved once.
            var byType = new Dictionary<string, List<Check>>();
            // CoinFlip rows appear in two places in the table; keying by type name merges them
            // into one list, so CoinFlip is still looked up once.
            foreach (var c in Checks)
            {
                List<Check> list;
                if (!byType.TryGetValue(c.Type, out list))
                    byType[c.Type] = list = new List<Check>();
                list.Add(c);
            }

            foreach (var kv in byType)
            {
                Type t = null;
                // With throwOnError false, GetType returns null for an unknown name instead of
                // throwing. The names carry no namespace, so a type only matches if it sits in the
                // global namespace of that assembly.
                try { t = asm.GetType(kv.Key, false); }
                catch {}
                if (t == null)
                {
                    log.AppendLine("  TYPE MISSING: " + kv.Key);
                    // When the type is gone, every one of its members is counted missing, each in
                    // the list its Required flag picks, so the spoken counts still include all
                    // affected members.
                    foreach (var c in kv.Value)
                        (c.Required ? missingRequired : missingOptional).Add(c.Type + "." + c.Member);
                    continue;
                }
                foreach (var c in kv.Value)
                {
                    bool found = false;
                    try
                    {
                        // Matching is by name only; parameter lists are not compared. Any
                        // exception from the lookup, such as an ambiguous match between overloads,
                        // is logged and leaves found false, so the member is reported missing.
                        found = c.Kind == 'F' ? t.GetField(c.Member, ANY) != null
                                              : t.GetMethod(c.Member, ANY) != null;
                    }
                    catch (Exception ex) { ModLog.Error("SelfTest probe " + c.Type + "." + c.Member, ex); }

                    log.AppendLine("  " + (found ? "ok   " : "MISS ") + c.Kind + " "
                                   + c.Type + "." + c.Member + (c.Required ? "" : "  (optional)"));
                    if (!found)
                        (c.Required ? missingRequired : missingOptional).Add(c.Type + "." + c.Member);
                }
            }

            // Scene-level: can the mod currently resolve the game objects?
            bool bound = false;
            // An exception from Resolve is swallowed and leaves bound false; bound only changes
            // the spoken wording and never the pass or fail result.
            try { bound = GameBinding.Resolve(); } catch {}
            log.AppendLine("  scene roots resolved: " + bound);
            log.AppendLine("------------------");
            ModLog.Info(log.ToString());

            if (missingRequired.Count > 0)
            {
                ModLog.Error("SelfTest FAILED. Missing required: " + string.Join(", ", missingRequired.ToArray()));
                // Names only the first required miss to keep the speech short; the full list is in
                // the error logged just above.
                Speech.Say("Self test failed. " + missingRequired.Count
                    + " required game members are missing, including "
                    + missingRequired[0] + ". The game has probably been updated"
                    + " and this mod needs a rebuild. Details are in"
                    + " UnfairFlipsAccess dot log.", true);
                return false;
            }

            if (missingOptional.Count > 0)
            {
                ModLog.Warn("SelfTest passed with " + missingOptional.Count
                    + " optional members missing: " + string.Join(", ", missingOptional.ToArray()));
                Speech.Say("Self test passed for the coin screen, but "
                    + missingOptional.Count + " members used by later screens"
                    + " are missing. " + (bound ? "" : "The game scene is not loaded yet. "), true);
                return true;
            }

            // This branch is reached only when both missing lists are empty, so every row of the
            // table was found.
            Speech.Say("Self test passed. All " + Checks.Length + " game members found. "
                + (bound ? "The coin scene is loaded and ready."
                         : "The coin scene is not loaded yet, which is normal on the title screen."), true);
            return true;
        }
    }

    // Speech over a screen reader or SAPI via Tolk. If Tolk cannot be loaded,
    // speech is log-only. A speech failure must never stop the mod, so every
    // call below is non-throwing.
    internal static class Speech
    {
        /// <summary>
        /// Loaded by file name through DllImport; if the DLL cannot be found, the first call throws
        /// and Init falls back to log-only speech.
        /// </summary>
        private const string TOLK = "Tolk.dll";
        private const CallingConvention CC = CallingConvention.Cdecl;
        /// <summary>
        /// Set only after every Init call has succeeded; while false, Say writes to the log instead
        /// of calling Tolk.
        /// </summary>
        private static bool _loaded;

        // Speech history, fed by Say() itself so announcements the mod makes
        // can be recalled. Bounded so a long session cannot grow this without
        // limit.
        private const int HistoryMax = 40;
        /// <summary>
        /// Index 0 is the newest entry. Only Say calls with buffer true add to it.
        /// </summary>
        private static readonly List<string> _history = new List<string>();
        // Index into _history for history walking: -1 = not walking.
        private static int _histCursor = -1;
        /// <summary>
        /// Set by every non-empty Say, buffered or not, so after a history walk it holds that exact
        /// text, including its "Newest." or "Oldest." prefix.
        /// </summary>
        public static string LastSpoken { get; private set; } = "";

        [DllImport(TOLK, CallingConvention = CC)]
        private static extern void Tolk_Load();
        [DllImport(TOLK, CallingConvention = CC)]
        private static extern void Tolk_Unload();
        [DllImport(TOLK, CallingConvention = CC)]
        private static extern IntPtr Tolk_DetectScreenReader();
        [DllImport(TOLK, CallingConvention = CC)]
        private static extern bool Tolk_HasSpeech();
        [DllImport(TOLK, CallingConvention = CC)]
        private static extern void Tolk_TrySAPI(bool trySAPI);
        [DllImport(TOLK, CharSet = CharSet.Unicode, CallingConvention = CC)]
        private static extern bool Tolk_Speak(
            [MarshalAs(UnmanagedType.LPWStr)] string str,
            bool interrupt);

        /// <summary>
        /// SAPI is enabled before detection so that, with no screen reader running, Tolk can still
        /// speak through SAPI; the reader name and speech flag are only logged. Any exception,
        /// including a missing Tolk.dll, leaves _loaded false.
        /// </summary>
        public static void Init()
        {
            try
            {
                Tolk_Load();
                Tolk_TrySAPI(true);
                IntPtr namePtr = Tolk_DetectScreenReader();
                string name = namePtr == IntPtr.Zero ? null : Marshal.PtrToStringUni(namePtr);
                bool hasSpeech = Tolk_HasSpeech();
                _loaded = true;
                ModLog.Info("Tolk loaded. reader=" + (name ?? "none (SAPI fallback)")
                            + " hasSpeech=" + hasSpeech);
            }
            catch (Exception ex)
            {
                _loaded = false;
                ModLog.Error("Tolk load failed -- speech will be log-only", ex);
            }
        }

        /// <summary>
        /// Null or empty text is dropped before anything else, so it neither replaces LastSpoken
        /// nor enters history.
        /// </summary>
        public static void Say(string text, bool interrupt = true, bool buffer = true)
        {
            if (string.IsNullOrEmpty(text)) return;
            LastSpoken = text;
            if (buffer)
            {
                // Newest first.
                _history.Insert(0, text);
                // Trims the oldest entry, so with HistoryMax at 40 the 41st buffered line pushes
                // out the first one.
                if (_history.Count > HistoryMax) _history.RemoveAt(_history.Count - 1);
                // New buffered speech ends any walk in progress, so the next HistoryWalk starts
                // again at the newest entry.
                _histCursor = -1;
            }
            if (!_loaded)
            {
                ModLog.Info("[speak-no-tolk] " + text);
                return;
            }
            try
            {
                // The result from Tolk is only logged; a false result is not retried.
                bool ok = Tolk_Speak(text, interrupt);
                ModLog.Info("[speak ok=" + ok + "] " + text);
            }
            catch (Exception ex) { ModLog.Error("Tolk_Speak threw", ex); }
        }

        /// <summary>
        /// Re-speaks with buffer false so a repeat does not add a duplicate history entry.
        /// </summary>
        public static void Repeat()
        {
            // The placeholder is not buffered, but Say still stores it as LastSpoken, so a second
            // Repeat repeats "Nothing said yet.".
            if (LastSpoken.Length == 0) { Say("Nothing said yet.", true, false); return; }
            Say(LastSpoken, true, false);
        }

        /// Speech history: dir = +1 walks older, -1 walks newer, clamped at
        /// the ends. Does not add to history itself.
        public static void HistoryWalk(int dir)
        {
            if (_history.Count == 0) { Say("No history yet.", true, false); return; }
            // The first step of a walk lands on the newest entry whatever dir is; later steps move
            // by dir and stay between 0 and Count - 1. Example with three entries: the first call
            // gives index 0, then +1 gives 1, +1 gives 2, and a further +1 stays at 2.
            if (_histCursor < 0) _histCursor = 0;
            else _histCursor = Math.Max(0, Math.Min(_history.Count - 1, _histCursor + dir));
            // Marks the ends so the user can tell when clamping has stopped movement; with a
            // single entry, index 0 is both ends and only "Newest." is said.
            Say((_histCursor == 0 ? "Newest. "
                 : (_histCursor == _history.Count - 1 ? "Oldest. " : "")) + _history[_histCursor],
                true, false);
        }

        /// <summary>
        /// Returns at once if Tolk never loaded; afterwards _loaded is false, so later Say calls go
        /// to the log only.
        /// </summary>
        public static void Shutdown()
        {
            if (!_loaded) return;
            try { Tolk_Unload(); } catch {}
            _loaded = false;
        }
    }
}
