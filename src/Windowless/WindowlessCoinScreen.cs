using System.Collections.Generic;

namespace UnfairFlipsAccess.Windowless
{
    // The one screen the player always lands on. Everything they can do with the coin and read off
    // it is here: the flip, the odds, the money, the combo, the ending, and the two doors into the
    // upgrade shop and settings.
    internal sealed class WindowlessCoinScreen : WindowlessScreen
    {
        // ----- Row tags -----
        private const string TagEnding   = "row.ending";
        /// <summary>
        /// Tags are compared by reference in Refresh, so each tag must stay one interned constant;
        /// two rows sharing a tag would pull the cursor to the first of them.
        /// </summary>
        private const string TagFlip     = "row.flip";
        private const string TagShop     = "row.shop";
        private const string TagLast     = "row.last";
        private const string TagStreak   = "row.streak";
        private const string TagMoney    = "row.money";
        private const string TagOdds     = "row.odds";
        private const string TagPayout   = "row.payout";
        private const string TagFlips    = "row.flips";
        private const string TagSettings = "row.settings";

        // Group labels. Spoken once when the cursor crosses from one to the next.
        private const string GrpOver    = "Game over";
        private const string GrpAction  = "Actions";
        private const string GrpResult  = "Last flip";
        private const string GrpNumbers = "Your numbers";
        private const string GrpMore    = "More";

        private readonly WindowlessHost _host;

        // One instance each, built once. They carry their cursor position across trips, which is
        // what a player expects: leaving the upgrade list and coming back should put you where
        // you were.
        private readonly WindowlessShopScreen _shop = new WindowlessShopScreen();
        private readonly WindowlessSettingsScreen _settings = new WindowlessSettingsScreen();

        public WindowlessCoinScreen(WindowlessHost host) { _host = host; }

        public override string Title { get { return "Coin"; } }

        protected override void BuildRows(List<ModRow> rows)
        {
            // One capture per build; every Detail delegate below closes over this snapshot, so the
            // detail text reports the state at the last Refresh, not the moment Enter or the
            // detail key is pressed.
            CoinSnapshot s = CoinSim.Capture();

            if (!s.Valid)
            {
                // Title screen, or a scene switch in progress. The list has one row that explains
                // itself, so the player hears why there is nothing to do rather than an empty
                // screen.
                rows.Add(new ModRow
                {
                    Tag    = TagFlip,
                    Label  = "Coin not loaded",
                    Group  = GrpAction,
                    Detail = delegate { return "The mod cannot find the CoinFlip object. If you are on the title screen this is normal. The self test is on the Settings screen."; },
                    Unavailable = delegate { return "the game scene is not ready"; },
                });
                // Settings stays reachable while the coin is missing, because the self test lives
                // there.
                AppendSettingsOpener(rows);
                return;
            }

            // Once the game is over, the ending comes first. It has no action of its own.
            if (s.PanelArrangement >= 4)
                AppendEndingRow(rows);

            // The flip itself.
            rows.Add(new ModRow
            {
                Tag    = TagFlip,
                Group  = GrpAction,
                Label  = "Flip the coin",
                Unavailable = CoinSim.FlipUnavailableReasonLive,
                Detail = delegate
                {
                    // Space is named because the game reads that key itself, whatever this list is
                    // doing.
                    return "Flips once. Heads pays " + Fmt.Money(s.NextHeadsPayout) +
                        " at your current streak of " + s.Streak + ", tails pays nothing and resets the streak." +
                        " Odds of heads are " + Fmt.Percent(s.HeadsChance) +
                        ". Space does the same thing -- that is the game's own key.";
                },
                Commit = CoinSim.CommitFlip,
            });

            // The label carries a short summary of the shop; a failure there leaves a bare label.
            string shopSummary = null;
            // A throwing shop capture must not cost the player the whole coin screen, so only the
            // summary is dropped and the row is still built.
            try { shopSummary = WindowlessShopScreen.Summary(); }
            catch (System.Exception e) { ModLog.Error("shop summary", e); }

            // Pushing the one cached shop screen keeps its cursor between visits; Push refreshes
            // it first, so prices are current on entry.
            rows.Add(new ModRow
            {
                Tag    = TagShop,
                Group  = GrpAction,
                Label  = "Upgrades" + (shopSummary != null ? ", " + shopSummary : ""),
                Detail = delegate
                {
                    return "Enter opens the upgrade list. Backspace comes back here." +
                        " The upgrades raise your heads chance, your payout, and the speed of the coin.";
                },
                Commit = delegate { _host.Push(_shop); },
            });

            // ----- What the coin just did -----
            rows.Add(new ModRow
            {
                Tag    = TagLast,
                Group  = GrpResult,
                Label  = "Last result: " + LastResultText(s),
                Detail = delegate
                {
                    if (s.IsFlipping) return "The coin is in the air. The result is not decided yet.";
                    // FlippedThisSession is false after a restart even with a saved streak, so the
                    // last result is reported as unknown rather than guessed.
                    if (!s.FlippedThisSession) return "You have not flipped since the game started, so there is no last result to report. The game does not save it.";
                    if (s.PrevWasHeads) return "The last flip was heads, and your streak is now " + s.Streak + ".";
                    return "The last flip was tails, which reset the streak to zero.";
                },
            });

            // Money before odds: "what do I have, that is what this flip is worth, these are the
            // odds I will get on it" is the order a player reads the screen in.
            rows.Add(new ModRow
            {
                Tag = TagMoney, Group = GrpNumbers,
                Label = "Money: " + Fmt.Money(s.MoneyCents),
                Detail = delegate
                {
                    // Money and payout are both in cents, so they add directly; 150 cents plus a
                    // 200 cent payout reads as the formatted 350.
                    return "You have " + Fmt.Money(s.MoneyCents) + ". Heads on the next flip would bring that to " +
                        Fmt.Money(s.MoneyCents + s.NextHeadsPayout) + ".";
                },
            });

            rows.Add(new ModRow
            {
                Tag = TagStreak, Group = GrpNumbers,
                Label = "Streak: " + Fmt.Plural(s.Streak, "head", "heads") + " in a row",
                Detail = delegate
                {
                    // The distance is 10 minus the streak, so at a streak of 7 this says 3 away;
                    // the AtEnding check below comes first so a streak of 10 never says 0 away.
                    string more = "Ten heads in a row ends the game. You are " + (10 - s.Streak) + " away.";
                    if (s.AtEnding) return "You reached ten. The game is over.";
                    // BigMoment still appends the distance sentence, which at nine reads 1 away.
                    if (s.BigMoment) return "Nine in a row. The next heads ends the game. " + more;
                    return "Each heads adds one and multiplies the payout. A tails resets it to zero. " + more;
                },
            });

            rows.Add(new ModRow
            {
                Tag = TagOdds, Group = GrpNumbers,
                Label = "Odds of heads: " + Fmt.Percent(s.HeadsChance),
                Detail = delegate
                {
                    return "Every flip rolls a fresh random number against " + Fmt.Percent(s.HeadsChance) +
                        ". The streak does not change the odds, only the payout. Heads chance upgrades raise this.";
                },
            });

            rows.Add(new ModRow
            {
                Tag = TagPayout, Group = GrpNumbers,
                Label = "Next heads pays: " + Fmt.Money(s.NextHeadsPayout),
                Detail = delegate
                {
                    // The wording describes one multiplier per heads already in the streak; the
                    // figure spoken at the end is NextHeadsPayout as captured, not one worked out
                    // here.
                    return "Base payout is " + Fmt.Money(s.BaseWorthCents) + ", multiplied by " +
                        Fmt.Multiplier(s.ComboMult) + " for each heads already in the streak." +
                        " At a streak of " + s.Streak + " the next heads pays " + Fmt.Money(s.NextHeadsPayout) + ".";
                },
            });

            rows.Add(new ModRow
            {
                Tag = TagFlips, Group = GrpNumbers,
                Label = "Total flips: " + s.NumFlips,
                Detail = delegate { return "You have flipped " + Fmt.Plural(s.NumFlips, "time", "times") + " in total. This counter includes the flip in progress."; },
            });

            // Settings is always the last row, in both the loaded and the unloaded layout.
            AppendSettingsOpener(rows);
        }

        private void AppendSettingsOpener(List<ModRow> rows)
        {
            rows.Add(new ModRow
            {
                Tag = TagSettings, Group = GrpMore, Label = "Settings",
                Detail = delegate { return "Enter opens sound, save, the key list, the self test and quit. Backspace comes back here."; },
                Commit = delegate { _host.Push(_settings); },
            });
        }

        // Reports which ending played, when the mod caught it, and says so plainly when it did not.
        private static void AppendEndingRow(List<ModRow> rows)
        {
            // Read once at build time; null means the watcher did not see which ending played, and
            // both label and detail fall back to a generic line.
            string fate = EndingWatcher.LastEndingFate;
            rows.Add(new ModRow
            {
                // No Commit: this row only reports.
                Tag = TagEnding,
                Group = GrpOver,
                Label = fate != null ? "The game is over. " + fate : "The game is over. Ten heads in a row.",
                Detail = delegate
                {
                    return fate != null ? fate + " That is one of five endings, chosen at random when you hit ten heads in a row. Your save has been reset, so the next flip starts a new game."
                        : "You reached ten heads in a row and the game ended, but the mod did not catch which of the five endings played. Your save has been reset.";
                },
            });
        }

        private static string LastResultText(CoinSnapshot s)
        {
            if (s.IsFlipping) return "still in the air";
            if (!s.FlippedThisSession) return "none yet this session";
            return s.PrevWasHeads ? "heads" : "tails";
        }

        // A one-line summary of the coin.
        public string StatusLine()
        {
            CoinSnapshot s = CoinSim.Capture();
            if (!s.Valid) return "The coin is not loaded.";

            // Same order of checks as LastResultText, so the status line and the Last result row
            // never disagree.
            string side = s.IsFlipping ? "Coin in the air"
                : !s.FlippedThisSession ? "No flips yet"
                : s.PrevWasHeads ? "Last was heads" : "Last was tails";

            return side + ". Money " + Fmt.Money(s.MoneyCents) + ". Streak "
                + s.Streak + ". Odds " + Fmt.Percent(s.HeadsChance) + ". Next heads pays "
                + Fmt.Money(s.NextHeadsPayout) + ".";
        }
    }

}
