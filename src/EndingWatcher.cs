using System;
using System.Reflection;
using HarmonyLib;

namespace UnfairFlipsAccess
{
    // The ending and the wipe.
    //
    // An ending runs CoinFlip.UnlockCheevo(<ending id>), and the save is reset
    // through MetaManager.WipeGame(). The game gives no spoken warning, so a
    // screen reader user would hear their progress vanish without knowing why.
    //
    // Both methods are patched with Harmony prefixes: UnlockCheevo names which
    // ending fired, and WipeGame announces any wipe that did not come from an
    // ending. The patches only announce; they never block. They are removed
    // on destroy.
    internal static class EndingWatcher
    {
        private static Harmony _harmony;

        // Tells the wipe patch that the wipe was announced as part of the
        // ending, so it does not say it a second time.
        private static bool _endingSeen;

        public static string LastEndingFate { get; private set; }

        public static void Install()
        {
            try
            {
                // UnpatchSelf removes only patches made under this id.
                _harmony = new Harmony(Plugin.Guid);

                MethodInfo unlock = AccessTools.Method(typeof(CoinFlip), "UnlockCheevo", new Type[] { typeof(string) });
                if (unlock == null)
                {
                    ModLog.Warn("CoinFlip.UnlockCheevo not found -- endings will not be announced.");
                }
                else
                {
                    // The prefix returns void, so Harmony always runs the original method after
                    // it.
                    _harmony.Patch(unlock, prefix: new HarmonyMethod(typeof(EndingWatcher), "OnCheevo"));
                    ModLog.Info("patched CoinFlip.UnlockCheevo");
                }

                MethodInfo wipe = AccessTools.Method(typeof(MetaManager), "WipeGame");
                if (wipe == null)
                {
                    ModLog.Warn("MetaManager.WipeGame not found -- wipes will not be announced.");
                }
                else
                {
                    _harmony.Patch(wipe, prefix: new HarmonyMethod(typeof(EndingWatcher), "OnWipe"));
                    ModLog.Info("patched MetaManager.WipeGame");
                }
            }
            catch (Exception e) { ModLog.Error("EndingWatcher.Install", e); }
        }

        public static void Uninstall()
        {
            try { if (_harmony != null) _harmony.UnpatchSelf(); }
            catch (Exception e) { ModLog.Error("EndingWatcher.Uninstall", e); }
            _harmony = null;
        }

        /// <summary>
        /// Called on scene load, so an ending flag from a previous run cannot silence a later wipe.
        /// </summary>
        public static void Reset()
        {
            _endingSeen = false;
            LastEndingFate = null;
        }

        // --- Patches --------------------------------------------------------

        // prefix(string achieveId)
        private static void OnCheevo(string __0)
        {
            try
            {
                // Harmony passes the first argument as __0; an empty or null id names no ending.
                if (string.IsNullOrEmpty(__0)) return;

                ModLog.Info("cheevo: " + __0);

                string fate = EndingFate(__0);
                if (fate != null)
                {
                    // Set before speaking so the WipeGame prefix that follows stays quiet even if
                    // Say throws.
                    _endingSeen = true;
                    LastEndingFate = fate;
                    // Only the ten-flip ending comes from ten heads in a row.
                    Speech.Say(fate + " That is the ending. "
                        + (__0 == "ENDING_10FLIP" ? "Ten heads in a row, and the" : "The") + " save has been reset.", interrupt: false);
                }
                // Other cheevos are left to MessageWatcher, which reads the
                // on-screen banner.
            }
            catch (Exception e) { ModLog.Error("EndingWatcher.OnCheevo", e); }
        }

        // prefix of MetaManager.WipeGame()
        private static void OnWipe()
        {
            try
            {
                ModLog.Info("MetaManager.WipeGame() called");

                // An ending wipe is announced with its own message, so a wipe
                // after ten heads or after an ending cheevo stays quiet here.
                int streak = GameBinding.Streak();
                // A streak of ten or more means the wipe came from the ten-heads win, which is
                // announced elsewhere.
                if (streak >= 10 || _endingSeen)
                {
                    ModLog.Info("wipe attributed to the ending (streak " + streak + ")");
                    return;
                }

                // Anything else that resets the player's save is announced.
                Speech.Say("Warning. The save file has been wiped and the game reset.", interrupt: true);
            }
            catch (Exception e) { ModLog.Error("EndingWatcher.OnWipe", e); }
        }

        // Which ending this id is, in plain words.
        private static string EndingFate(string id)
        {
            // Only these ids count as endings; any other id returns null and is not treated as
            // one.
            switch (id)
            {
                case "ENDING_ROLL":   return "Your coin rolled off the table and away.";
                case "ENDING_EGGBUG": return "Your coin turned into a bug and left.";
                case "ENDING_UP":     return "Your coin went up and never came back down.";
                case "ENDING_BOOM":   return "Your coin exploded.";
                case "ENDING_10FLIP": return "Your coin landed heads, and you got a good job sticker.";
                default:              return null;
            }
        }

        /// Whether an ending is what is on screen right now.
        public static bool EndingOnScreen()
        {
            try
            {
                // Panel arrangements 4 and 5 are the ending screens.
                int arrangement = GameBinding.PanelArrangement();
                return arrangement == 4 || arrangement == 5;
            }
            catch { return false; }
        }
    }
}
