using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnfairFlipsAccess
{
    // The single place that touches the game.
    //
    // The money, streak, flip counter and heads chance are public, so they are
    // read directly; the coin's flip-in-progress, its last result and the
    // selected coin are private, so they are read by reflection and bound once
    // here rather than repeated through the mod.
    internal static class GameBinding
    {
        /// <summary>
        /// Public is included so a field that is public in some build still binds.
        /// </summary>
        private const BindingFlags PRIV =
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static CoinFlip _coin;
        private static PlayerMoney _money;
        private static PanelManager _panels;
        private static MessageManager _messages;
        private static MetaManager _meta;

        private static FieldInfo _fIsFlipping;
        private static FieldInfo _fPrevWasHeads;
        private static FieldInfo _fFlipBlocked;
        private static FieldInfo _fCurrentCoin;

        private static bool _reflectionBound;

        // ---- attached roots -----------------------------------------------

        public static CoinFlip Coin { get { return _coin; } }
        public static MetaManager Meta { get { return _meta; } }
        public static MessageManager Messages { get { return _messages; } }

        /// <summary>
        /// Readiness depends on the coin alone; the other roots may still be null and every read
        /// falls back on its own.
        /// </summary>
        public static bool Ready { get { return _coin != null; } }

        public static bool Resolve()
        {
            try
            {
                // Each root is looked up only while null, so a retry after a partial success does
                // not search again for what was found.
                if (_coin == null) _coin = UnityEngine.Object.FindObjectOfType<CoinFlip>();
                if (_coin == null) return false;

                if (_money == null) _money = UnityEngine.Object.FindObjectOfType<PlayerMoney>();
                if (_panels == null) _panels = UnityEngine.Object.FindObjectOfType<PanelManager>();
                if (_messages == null) _messages = UnityEngine.Object.FindObjectOfType<MessageManager>();
                // The coin's own metaManager reference is preferred, and the scene search is used
                // only when it is unset.
                if (_meta == null) _meta = _coin.metaManager;
                if (_meta == null) _meta = UnityEngine.Object.FindObjectOfType<MetaManager>();

                BindReflection();
                return true;
            }
            catch (Exception e)
            {
                ModLog.Error("GameBinding.Resolve failed", e);
                return false;
            }
        }

        private static void BindReflection()
        {
            // Bound once per process; FieldInfo belongs to the type, not to a scene, so Invalidate
            // leaves it in place.
            if (_reflectionBound) return;
            _reflectionBound = true;
            // Cleared before binding so the list names only the fields missing from this attempt.
            MissingMembers.Clear();

            Type t = typeof(CoinFlip);
            _fIsFlipping = Bind(t, "isFlipping");
            _fPrevWasHeads = Bind(t, "prevWasHeads");
            _fFlipBlocked = Bind(t, "flipBlocked");
            _fCurrentCoin = Bind(t, "currentCoin");
        }

        private static FieldInfo Bind(Type t, string name)
        {
            try
            {
                FieldInfo f = t.GetField(name, PRIV);
                if (f == null)
                {
                    MissingMembers.Add(t.Name + "." + name);
                    ModLog.Warn("could not bind private field " + t.Name + "." + name);
                }
                return f;
            }
            catch (Exception e)
            {
                MissingMembers.Add(t.Name + "." + name);
                ModLog.Error("binding " + t.Name + "." + name, e);
                return null;
            }
        }

        // ---- reads (all fail soft to a safe value) -------------------------

        public static bool IsFlipping()
        {
            try { return _fIsFlipping != null && _coin != null && (bool)_fIsFlipping.GetValue(_coin); }
            catch (Exception e) { ModLog.Error("read isFlipping", e); return false; }
        }

        public static bool PrevWasHeads()
        {
            try { return _fPrevWasHeads != null && _coin != null && (bool)_fPrevWasHeads.GetValue(_coin); }
            catch (Exception e) { ModLog.Error("read prevWasHeads", e); return false; }
        }

        public static bool FlipBlocked()
        {
            try { return _fFlipBlocked != null && _coin != null && (bool)_fFlipBlocked.GetValue(_coin); }
            catch (Exception e) { ModLog.Error("read flipBlocked", e); return false; }
        }

        public static int CurrentCoin()
        {
            // A missing currentCoin field reads as coin 0.
            try { return _fCurrentCoin != null && _coin != null ? (int)_fCurrentCoin.GetValue(_coin) : 0; }
            catch (Exception e) { ModLog.Error("read currentCoin", e); return 0; }
        }

        public static long MoneyInCents()
        {
            if (_money == null) return 0L;
            return _money.moneyInCents;
        }

        public static int Streak()
        {
            if (_coin == null) return 0;
            return _coin.GetHeadsStreak();
        }

        public static int NumFlips() { return _coin == null ? 0 : _coin.GetNumFlips(); }
        public static float HeadsChance() { return _coin == null ? 0f : _coin.flipHeadsChance; }
        public static int BaseWorth() { return _coin == null ? 0 : _coin.baseFlipWorthInCents; }
        /// <summary>
        /// With no coin, a multiplier of 1 keeps payout maths neutral rather than zeroing it.
        /// </summary>
        public static float ComboMult() { return _coin == null ? 1f : _coin.flipComboMultiplier; }
        public static float FlipDuration() { return _coin == null ? 1f : _coin.flipDuration; }
        public static bool FlippedThisSession() { return _coin != null && _coin.flippedThisSession; }

        // The panel arrangement on screen, or -1 when the panels are not found.
        public static int PanelArrangement()
        {
            if (_panels == null) return -1;
            return _panels.GetCurrentArrangement();
        }

        // ---- derived -------------------------------------------------------

        // The payout of a heads that brings the streak to streakAfterFlip:
        //   baseFlipWorthInCents * CeilToInt(flipComboMultiplier ^ (streakAfterFlip - 1))
        // read from the live coin.
        public static long PayoutForStreak(int streakAfterFlip)
        {
            try
            {
                // No payout below a streak of one; the first heads pays
                // exactly the base worth.
                if (streakAfterFlip < 1) return 0L;
                // Example: worth 100 cents, multiplier 1.5, streak 3 gives 1.5^2 = 2.25, ceiling
                // 3, so 300 cents.
                float f = Mathf.Pow(ComboMult(), streakAfterFlip - 1);
                // The multiplier is rounded up before scaling, so the payout is always a whole
                // multiple of the base worth.
                return BaseWorth() * Mathf.CeilToInt(f);
            }
            catch (Exception e) { ModLog.Error("PayoutForStreak", e); return 0L; }
        }

        public static long NextHeadsPayout()
        {
            // Streak() is 0 with no coin, so this asks for a streak of 1 and pays the base worth,
            // itself 0 then.
            return PayoutForStreak(Streak() + 1);
        }

        // ---- actions -------------------------------------------------------

        public static void DoFlip()
        {
            if (_coin == null) throw new InvalidOperationException("CoinFlip not resolved");
            _coin.DoFlip();
        }

        public static void SaveGame()
        {
            if (_meta == null) throw new InvalidOperationException("MetaManager not resolved");
            _meta.SaveGame();
        }

        // ---- messages ------------------------------------------------------

        public static string[] VisibleMessages()
        {
            try { return _messages == null ? new string[0] : _messages.GetVisibleMessages(); }
            catch (Exception e) { ModLog.Error("GetVisibleMessages", e); return new string[0]; }
        }

        // Cached roots belong to a scene. Called from the sceneLoaded event so
        // the first keypress after a transition cannot read a destroyed coin.
        public static void Invalidate()
        {
            // The reflected FieldInfo handles are kept; only scene objects are dropped.
            _coin = null;
            _money = null;
            _panels = null;
            _messages = null;
            _meta = null;
        }

        // Which private members were missing, and so which values are unknown.
        public static readonly List<string> MissingMembers = new List<string>();
    }
}
