/*
 * Tracks the coin-flip screen and the upgrade shop through GameBinding and speaks what happens.
 * CoinSim detects each flip in two stages: the frame it is committed, where a rise in the heads
 * streak means heads, and a later frame where isFlipping clears and the payout is read as a change
 * in money. Flips started by CommitFlip and flips the game starts on its own fill the same
 * pre-flip fields, and Poll, run every frame, both settles a pending flip and notices new ones by
 * comparing the flip count with its cached values. ShopSim lists upgrades with level, cost and
 * affordability, and Buy presses one upgrade's button and reports whether its level rose.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace UnfairFlipsAccess.Windowless
{
    // Reads the live state of the coin screen and runs the two-stage flip.
    //
    // DoFlip offers no completion signal, so both stages are observed:
    // stage 1 on the frame the flip is committed (streak and flip counters
    // already advanced, which tells heads/tails), stage 2 when isFlipping
    // settles (the payout has been paid).
    internal sealed class CoinSnapshot
    {
        /// <summary>
        /// False when the scene was not bound or a read threw; the other fields then keep whatever
        /// was read so far, or their defaults.
        /// </summary>
        public bool Valid;
        public long MoneyCents;
        public float HeadsChance;
        public int BaseWorthCents;
        public float ComboMult;
        public int Streak;
        public int NumFlips;
        public bool IsFlipping;
        public bool FlipBlocked;
        public bool FlippedThisSession;
        public bool PrevWasHeads;
        /// <summary>
        /// Computed as PayoutForStreak(Streak + 1): with a current streak of 2 it is the payout for
        /// a third heads in a row.
        /// </summary>
        public long NextHeadsPayout;  // payout for the next heads
        public int PanelArrangement;  // panels: 3 big moment, 4 theEnd
        public bool AtEnding;         // the game is over
        public bool BigMoment;        // the next heads wins it
        /// <summary>
        /// True once a flip has been made this session and the coin is no longer in the air.
        /// </summary>
        public bool HasLastResult { get { return FlippedThisSession && !IsFlipping; } }
    }

    internal static class CoinSim
    {
        /// <summary>
        /// True from stage 1 until Poll settles the flip, gives up on it at the timeout, or hits an
        /// exception; while set, Poll does no external-flip detection.
        /// </summary>
        private static bool _pending;
        /// <summary>
        /// Money, streak and flip count from just before the flip; Settle uses them for the money
        /// delta and the spoken streak.
        /// </summary>
        private static long _preMoney;
        private static int _preStreak, _preFlips;
        private static int _postStreak;
        /// <summary>
        /// Stage-1 verdict, true when the streak rose; Settle checks it against prevWasHeads.
        /// </summary>
        private static bool _syncHeads;
        /// <summary>
        /// Uses Unity's real-time clock, which ignores the game's time scale, so the settle timeout
        /// keeps counting even if game time is slowed or paused.
        /// </summary>
        private static float _armedAt;
        // Change detector, checked every frame, so a flip that the mod did
        // not start is still announced.
        private static bool _cacheValid;
        private static int _seenFlips, _seenStreak;
        private static long _seenMoney;
        // A flip that has been outstanding this long without settling is
        // reported and abandoned rather than waited on forever.
        private const float SettleTimeoutSeconds = 25f;

        public static CoinSnapshot Capture()
        {
            var s = new CoinSnapshot();
            try
            {
                // If binding fails, the snapshot is returned with Valid false and every field at
                // its default.
                if (!GameBinding.Resolve()) return s;
                s.MoneyCents = GameBinding.MoneyInCents();
                s.HeadsChance = GameBinding.HeadsChance();
                s.BaseWorthCents = GameBinding.BaseWorth();
                s.ComboMult = GameBinding.ComboMult();
                s.Streak = GameBinding.Streak();
                s.NumFlips = GameBinding.NumFlips();
                s.IsFlipping = GameBinding.IsFlipping();
                s.FlipBlocked = GameBinding.FlipBlocked();
                s.FlippedThisSession = GameBinding.FlippedThisSession();
                s.PrevWasHeads = GameBinding.PrevWasHeads();
                s.NextHeadsPayout = GameBinding.PayoutForStreak(s.Streak + 1);
                s.PanelArrangement = GameBinding.PanelArrangement();
                s.AtEnding = s.PanelArrangement == 4;
                s.BigMoment = s.PanelArrangement == 3;
                s.Valid = true;
            }
            catch (Exception ex) { ModLog.Error("CoinSim.Capture", ex); s.Valid = false; }
            return s;
        }

        public static bool Pending { get { return _pending; } }

        /// Live (non-snapshot) check of whether a flip can start right now.
        public static string FlipUnavailableReasonLive()
        {
            // Ready is checked first so the later probes only run once the scene is bound; the
            // first matching reason wins, and null means a flip may start.
            if (!GameBinding.Ready) return "the coin is not loaded yet";
            if (GameBinding.PanelArrangement() >= 4) return "the game has ended"; // panels.theEnd
            if (GameBinding.FlipBlocked()) return "the game is blocking flips right now";
            if (GameBinding.IsFlipping()) return "the coin is still in the air";
            return null;
        }

        public static void CommitFlip()
        {
            string reason = FlipUnavailableReasonLive();
            if (reason != null)
            {
                Speech.Say("Cannot flip: " + reason + ".", true, true);
                return;
            }

            // Counters are read on the same frame as DoFlip, so the before and after values
            // bracket this one call.
            _preMoney = GameBinding.MoneyInCents();
            _preStreak = GameBinding.Streak();
            _preFlips = GameBinding.NumFlips();
            try { GameBinding.DoFlip(); }
            catch (Exception ex) { ModLog.Error("DoFlip threw", ex); Speech.Say("The flip failed. See the log.", true, true); return; }

            int postFlips = GameBinding.NumFlips();
            _postStreak = GameBinding.Streak();
            // An unchanged flip count means DoFlip returned without starting a flip, so nothing is
            // armed and Poll will not wait for a settle.
            if (postFlips == _preFlips)
            {
                ModLog.Warn("DoFlip did not advance numFlips (" + _preFlips + ") -- no flip started");
                Speech.Say("The flip did not start.", true, true);
                return;
            }
            // Example: a streak of 2 becoming 3 gives heads; a streak of 4 dropping to 0 gives
            // tails, as does 0 staying 0.
            _syncHeads = _postStreak > _preStreak;
            ModLog.Info("flip stage1 (mod): flips " + _preFlips + "->" + postFlips
                + ", streak " + _preStreak + "->" + _postStreak + ", heads=" + _syncHeads);
            _pending = true;
            _armedAt = Time.realtimeSinceStartup;
            // Keep the change detector aligned so this flip is not also
            // announced as an external flip by the always-run poll.
            _seenFlips = postFlips; _seenStreak = _postStreak; _seenMoney = _preMoney;
            _cacheValid = true;
        }

        // A flip that did not start from a mod key is tracked the same way as
        // one the mod started, but its parts are already known.
        private static void OnExternalFlip(int postFlips, int postStreak)
        {
            // The values cached on the last frame stand in for the pre-flip state, so the money
            // delta Settle reports is measured from that frame.
            _preMoney = _seenMoney; _preStreak = _seenStreak; _preFlips = _seenFlips;
            _postStreak = postStreak;
            _syncHeads = postStreak > _seenStreak;
            ModLog.Info("flip stage1 (external): flips " + _seenFlips + "->" + postFlips
                + ", streak " + _seenStreak + "->" + postStreak + ", heads=" + _syncHeads);
            _pending = true;
            _armedAt = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Heads lines are based on the new streak and tails lines on the streak just lost.
        /// Example: tails after a streak of 5 gives "Tails. Streak of 5 lost.", while tails after 2
        /// gives just "Tails.".
        /// </summary>
        private static string Stage1Line(bool heads, int preStreak, int postStreak)
        {
            if (heads)
            {
                if (postStreak >= 10) return "Heads. Ten in a row. That is the ending.";
                if (postStreak == 9) return "Heads. Streak nine. One more wins it.";
                return "Heads. Streak " + postStreak + ".";
            }
            if (preStreak >= 3) return "Tails. Streak of " + preStreak + " lost.";
            return "Tails.";
        }

        // Called once per frame by the mod, so it works whether or not the
        // accessible window is open and whether or not the flip started here.
        public static void Poll()
        {
            if (!GameBinding.Ready) return;   // bound flag only; no per-frame FindObjectOfType
            try
            {
                int flips = GameBinding.NumFlips(), streak = GameBinding.Streak();
                long money = GameBinding.MoneyInCents();
                // The first Poll after a Reset only records current values, so counts that moved
                // while nothing was watching are not taken for a flip.
                if (!_cacheValid)
                {
                    _seenFlips = flips; _seenStreak = streak; _seenMoney = money; _cacheValid = true;
                    return;
                }
                if (_pending)
                {
                    if (GameBinding.IsFlipping())
                    {
                        // An aborted flip may never clear isFlipping. Give up
                        // after a generous timeout rather than swallowing every
                        // later flip until the game is reopened.
                        if (Time.realtimeSinceStartup - _armedAt > SettleTimeoutSeconds)
                        {
                            _pending = false;
                            ModLog.Warn("flip settle timed out after " + SettleTimeoutSeconds + "s");
                            // Spoken without interrupting; the cache keeps the values stage 1 set,
                            // so later frames resync through the normal path below.
                            Speech.Say("The coin has not settled. Payout not confirmed.", false, true);
                        }
                        return;
                    }
                    // Cleared before Settle so that an exception inside Settle still leaves no
                    // flip pending.
                    _pending = false;
                    Settle();
                    // The cache is re-read after Settle rather than taken from flips and streak,
                    // because those were read before the coin landed.
                    _seenFlips = GameBinding.NumFlips(); _seenStreak = GameBinding.Streak();
                    _seenMoney = GameBinding.MoneyInCents();
                    return;
                }
                // Only an increase counts as a new flip; an equal or lower count just resyncs on
                // the next line. _seenMoney is left at its pre-flip value here, having already
                // been copied into _preMoney.
                if (flips > _seenFlips) { OnExternalFlip(flips, streak); _seenFlips = flips; _seenStreak = streak; return; }
                _seenFlips = flips; _seenStreak = streak; _seenMoney = money;
            }
            catch (Exception ex) { _pending = false; ModLog.Error("CoinSim.Poll", ex); }
        }

        /// <summary>
        /// Runs once the coin has settled: reads prevWasHeads and money, checks them against stage
        /// 1, and speaks one combined line built from Stage1Line plus the money result.
        /// </summary>
        private static void Settle()
        {
            bool afterHeads = GameBinding.PrevWasHeads();
            long postMoney = GameBinding.MoneyInCents();
            long delta = postMoney - _preMoney;
            ModLog.Info("flip stage2: prevWasHeads=" + afterHeads + " (stage1 said " + _syncHeads
                + "), money " + _preMoney + "->" + postMoney + " (delta " + delta + ")");

            // When the two readings disagree, no streak line is built; only the game's own verdict
            // and the balance are spoken.
            if (afterHeads != _syncHeads)
            {
                // The two readings disagreeing means the assumed mechanics
                // have changed, which is worth flagging rather than guessing.
                ModLog.Error("VERIFY MISMATCH: streak delta said heads=" + _syncHeads
                    + " but prevWasHeads=" + afterHeads);
                Speech.Say("Result unclear. The game says " + (afterHeads ? "heads" : "tails")
                    + ". Balance " + Fmt.Money(postMoney) + ".", false, true);
                return;
            }

            string final = Stage1Line(afterHeads, _preStreak, _postStreak);
            if (!afterHeads)
            {
                // On tails, a balance that did not change adds nothing, so a plain tails after a
                // short streak is spoken as just "Tails.".
                if (delta != 0) final += " Balance changed by " + Fmt.Money(delta) + ". Now " + Fmt.Money(postMoney) + ".";
                Speech.Say(final, true, true);
                return;
            }
            // Example: 150 cents before and 450 after gives a delta of 300, spoken through
            // Fmt.Money as the amount paid.
            if (delta > 0)
                final += " Paid " + Fmt.Money(delta) + ". Balance " + Fmt.Money(postMoney) + ".";
            else
            {
                ModLog.Warn("heads with no positive money delta (" + delta + ")");
                final += " No payout was recorded. Balance " + Fmt.Money(postMoney) + ".";
            }
            Speech.Say(final, true, true);
        }

        /// <summary>
        /// Leaves the pre-flip fields alone; the next Poll re-primes the cache from live values
        /// instead of comparing against stale ones.
        /// </summary>
        public static void Reset() { _pending = false; _cacheValid = false; }
    }

    // Reads the in-game upgrade shop. The ShopButtons on MetaManager already
    // know their display name, level, cost and all-out text; clicking one's
    // button performs the upgrade.
    internal sealed class ShopEntry
    {
        public ShopButton Button;
        public string Name;
        /// <summary>
        /// Also null when no cost could be read for the current level.
        /// </summary>
        public long? Cost;       // null = maxed
        /// <summary>
        /// MaxLevel is the length of the costs array and Level indexes into it. Example: with five
        /// costs, level 2 is priced at costs[2], and level 5 marks the entry maxed.
        /// </summary>
        public int Level, MaxLevel;
        public bool Maxed, Affordable;
        public string AllOutText;
    }

    internal sealed class ShopSnapshot
    {
        public bool Ready;
        public long Money;
        public readonly List<ShopEntry> Entries = new List<ShopEntry>();
        /// <summary>
        /// Explains why Ready is false; left null when entries were found.
        /// </summary>
        public string Problem;
    }

    internal static class ShopSim
    {
        /// <summary>
        /// Cached field lookup for ShopButton.button, filled on first use by ResolveButton.
        /// </summary>
        private static FieldInfo _fButton;

        public static ShopSnapshot Capture()
        {
            var s = new ShopSnapshot();
            try
            {
                if (!GameBinding.Ready) { s.Problem = "The game is not loaded yet."; return s; }
                s.Money = GameBinding.MoneyInCents();
                ShopButton[] buttons = null;
                MetaManager mm = GameBinding.Meta;
                // The MetaManager list is tried first; a missing, empty or unreadable list falls
                // back to every ShopButton found in the scene.
                if (mm != null)
                {
                    try { buttons = mm.shopButtons; } catch {}
                }
                if (buttons == null || buttons.Length == 0)
                {
                    try { buttons = UnityEngine.Object.FindObjectsOfType<ShopButton>(); } catch {}
                }
                if (buttons == null || buttons.Length == 0)
                {
                    s.Problem = "The shop is not open."; return s;
                }
                foreach (var sb in buttons)
                {
                    if (sb == null) continue;
                    var e = new ShopEntry { Button = sb };
                    // Each field read is guarded on its own, so one unreadable field keeps its
                    // default while the rest of the entry is still filled.
                    try { e.Name = sb.purchaseText; } catch {}
                    try { e.AllOutText = sb.allOutText; } catch {}
                    try { e.Level = sb.GetShopLevel(); } catch {}
                    try { e.MaxLevel = sb.costs != null ? sb.costs.Length : 0; } catch {}
                    // With costs null or empty, MaxLevel is 0, so the entry never counts as maxed
                    // and gets no cost; Buy then reports that it has no readable price.
                    e.Maxed = e.MaxLevel > 0 && e.Level >= e.MaxLevel;
                    if (!e.Maxed)
                    {
                        // The range check keeps a negative level, or one beyond the array, from
                        // being used as an index; Cost then stays null and Affordable false.
                        try { if (sb.costs != null && e.Level >= 0 && e.Level < sb.costs.Length)
                                  e.Cost = sb.costs[e.Level]; } catch {}
                        e.Affordable = e.Cost.HasValue && s.Money >= e.Cost.Value;
                    }
                    if (string.IsNullOrEmpty(e.Name)) e.Name = "Upgrade";
                    s.Entries.Add(e);
                }
                s.Ready = s.Entries.Count > 0;
                if (!s.Ready) s.Problem = "No upgrades were found.";
            }
            catch (Exception ex) { ModLog.Error("ShopSim.Capture", ex); s.Problem = "The shop could not be read."; }
            return s;
        }

        private static Button ResolveButton(ShopButton sb)
        {
            if (sb == null) return null;
            try
            {
                // A failed lookup leaves _fButton null, so the lookup and its warning repeat on
                // every call.
                if (_fButton == null)
                {
                    _fButton = typeof(ShopButton).GetField("button",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (_fButton == null) ModLog.Warn("ShopButton.button not found");
                }
                return _fButton != null ? _fButton.GetValue(sb) as Button : null;
            }
            catch (Exception ex) { ModLog.Error("ResolveButton", ex); return null; }
        }

        public static void Buy(ShopEntry e)
        {
            if (e == null || e.Button == null) { Speech.Say("That upgrade is not available.", true, true); return; }
            if (e.Maxed)
            {
                Speech.Say(e.Name + " is fully upgraded" + (string.IsNullOrEmpty(e.AllOutText) ? "." : ". " + e.AllOutText), true, true);
                return;
            }
            if (!e.Cost.HasValue)
            {
                Speech.Say(e.Name + " has no readable price, so it was not bought.", true, true);
                return;
            }
            // Money is read live rather than taken from the snapshot, which may be older than a
            // later flip or purchase.
            long money = GameBinding.MoneyInCents();
            if (money < e.Cost.Value)
            {
                Speech.Say("Cannot afford " + e.Name + ". It costs " + Fmt.Money(e.Cost.Value)
                    + " and you have " + Fmt.Money(money) + ".", true, true);
                return;
            }
            int before = e.Level;
            try
            {
                Button b = ResolveButton(e.Button);
                if (b == null) { Speech.Say(e.Name + " has no button to press.", true, true); return; }
                // Invokes the button's click listeners directly, the same handlers a mouse click
                // would run.
                b.onClick.Invoke();
            }
            catch (Exception ex) { ModLog.Error("ShopSim.Buy", ex); Speech.Say(e.Name + " could not be bought.", true, true); return; }

            // Starts equal to before, so a failing level read counts as not bought.
            int after = before;
            try { after = e.Button.GetShopLevel(); } catch {}
            long postMoney = GameBinding.MoneyInCents();
            // Success is judged only by the level rising; money is used just for the report.
            // Example: 500 before and 300 after gives "Spent" 200; if nothing was spent, that
            // sentence is left out.
            if (after > before)
            {
                long spent = money - postMoney;
                string lvl = e.MaxLevel > 0 ? " Level " + after + " of " + e.MaxLevel + "." : " Level " + after + ".";
                Speech.Say("Bought " + e.Name + "." + lvl
                    + (spent > 0 ? " Spent " + Fmt.Money(spent) + "." : "")
                    + " Balance " + Fmt.Money(postMoney) + ".", true, true);
            }
            else
            {
                ModLog.Warn("buy did not raise level for " + e.Name + " (level " + before + ", money " + money + "->" + postMoney + ")");
                Speech.Say(e.Name + " was not bought. Balance " + Fmt.Money(postMoney) + ".", true, true);
            }
        }
    }
}
