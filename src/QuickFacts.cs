/*
 * Maps the number keys to one-line facts read live from GameBinding and, for key 7, from a ShopSim
 * snapshot. Handle picks the fact builder by digit, and Say speaks the result with interruption.
 * Until the coin is resolved, every digit gets the not-loaded message instead.
 */
using System;

namespace UnfairFlipsAccess
{
    // Number keys 1 to 7: the headline values, spoken on request.
    internal static class QuickFacts
    {
        public static bool Handle(int digit)
        {
            // Before the coin is resolved, every digit is answered here and returns true,
            // including digits with no fact, so the caller stops checking keys.
            if (!GameBinding.Ready)
            {
                Speech.Say("The game is not loaded yet.", interrupt: true);
                return true;
            }

            switch (digit)
            {
                case 1: Say(Money()); return true;
                case 2: Say(Streak()); return true;
                case 3: Say(Odds()); return true;
                case 4: Say(NextPayout()); return true;
                case 5: Say(TotalFlips()); return true;
                case 6: Say(LastResult()); return true;
                case 7: Say(ShopSummary()); return true;
                // Returning false lets the caller go on to the remaining number keys.
                default: return false;
            }
        }

        private static void Say(string s)
        {
            if (!string.IsNullOrEmpty(s)) Speech.Say(s, interrupt: true);
        }

        // 1. How much money the player has.
        private static string Money()
        {
            return "Money " + Fmt.Money(GameBinding.MoneyInCents()) + ".";
        }

        // 2. The current heads streak.
        private static string Streak()
        {
            int s = GameBinding.Streak();
            // Zero or a negative streak is reported as the last flip being tails.
            if (s <= 0) return "No streak. The last flip was tails.";
            if (s >= 10) return "Streak ten. That is the ending.";
            // Example: a streak of 7 gives "Streak 7. 3 more heads to win."
            return "Streak " + s + ". " + (10 - s) + " more heads to win.";
        }

        // 3. The heads chance.
        private static string Odds()
        {
            // This rounds to a whole percent, unlike Fmt.Percent, which keeps one decimal.
            int pct = (int)Math.Round(GameBinding.HeadsChance() * 100f);
            return "Heads chance " + pct + " percent.";
        }

        // 4. What the next heads pays, computed from the coin's worth and combo.
        private static string NextPayout()
        {
            return "The next heads pays " + Fmt.Money(GameBinding.NextHeadsPayout()) + ".";
        }

        // 5. Total flips.
        private static string TotalFlips()
        {
            return "Total flips " + GameBinding.NumFlips() + ".";
        }

        // 6. The last result, read from the coin.
        private static string LastResult()
        {
            if (!GameBinding.FlippedThisSession()) return "Nothing has been flipped yet this session.";
            // This is checked before PrevWasHeads, so no result is reported while the coin is
            // still in the air.
            if (GameBinding.IsFlipping()) return "The coin is still in the air.";
            return GameBinding.PrevWasHeads() ? "The last flip was heads." : "The last flip was tails.";
        }

        // 7. A one line shop summary.
        private static string ShopSummary()
        {
            Windowless.ShopSnapshot snap = Windowless.ShopSim.Capture();
            // The snapshot's own Problem text is preferred when it has one.
            if (!snap.Ready) return snap.Problem ?? "The shop is not available.";

            int affordable = 0;
            int maxed = 0;
            foreach (Windowless.ShopEntry e in snap.Entries)
            {
                // A maxed entry is never also counted as affordable, so the two counts do not
                // overlap.
                if (e.Maxed) maxed++;
                else if (e.Affordable) affordable++;
            }
            // An empty entry list also passes this test (0 equals 0), so it is reported as fully
            // bought.
            if (affordable == 0 && maxed == snap.Entries.Count)
                return "Every upgrade is fully bought.";
            string cheapest = "";
            // The cheapest upgrade is only named when nothing is affordable. Maxed entries and
            // entries with no cost are skipped, and if none remain, the hint is left out.
            if (affordable == 0)
            {
                long low = long.MaxValue;
                string lowName = null;
                foreach (Windowless.ShopEntry e in snap.Entries)
                {
                    if (e.Maxed || e.Cost == null) continue;
                    if (e.Cost.Value < low) { low = e.Cost.Value; lowName = e.Name; }
                }
                if (lowName != null) cheapest = " Cheapest is " + lowName + " at " + Fmt.Money(low) + ".";
            }
            return "Money " + Fmt.Money(snap.Money) + ". " +
                   affordable + " of " + snap.Entries.Count + " upgrades affordable, " +
                   maxed + " fully bought." + cheapest +
                   " Down arrow to Upgrades and press Enter to open them.";
        }

        public static string HelpLine()
        {
            return "Number keys: 1 money, 2 streak, 3 heads chance, 4 next payout, 5 total flips, 6 last result, 7 shop summary.";
        }
    }
}
