/*
 * Tests for the mod's wording helpers, the windowless list screen's cursor and section moves,
 * payout rules, flip, settle and shop announcements, speech history and the self test. Each test
 * inherits ModRun, so it starts on the title scene with a fresh plugin and no save file; Play
 * loads the game scene from a save string, Press runs key frames, and Heard returns only lines
 * spoken since its previous call. Tests that read Coin or the shop call Play first, and a bare
 * Heard() call drains earlier speech so the next assertion sees only the step under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnfairFlipsAccess.Windowless;
using UnityEngine;
using Xunit;

namespace UnfairFlipsAccess.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests : ModRun
    {
        [Fact]
        public void MoneyPercentAndMultiplierWording()
        {
            // Money takes cents: 123456789 reads as 1,234,567 dollars 89 cents, and a negative
            // amount gets a leading "minus".
            Assert.Equal("nothing", Fmt.Money(0));
            Assert.Equal("1 cent", Fmt.Money(1));
            Assert.Equal("1 dollar", Fmt.Money(100));
            Assert.Equal("1 dollar 1 cent", Fmt.Money(101));
            Assert.Equal("1,234,567 dollars 89 cents", Fmt.Money(123456789));
            Assert.Equal("minus 123 dollars 45 cents", Fmt.Money(-12345));
            // Percent clamps to 0 to 100, so 1.5 reads 100 and -0.1 reads 0, and it keeps one
            // decimal only when needed, as 0.505 gives 50.5.
            Assert.Equal("50 percent", Fmt.Percent(0.5f));
            Assert.Equal("50.5 percent", Fmt.Percent(0.505f));
            Assert.Equal("100 percent", Fmt.Percent(1.5f));
            Assert.Equal("0 percent", Fmt.Percent(-0.1f));
            // Whole multipliers drop the decimal: 2 gives "2 times", 1.5 keeps "1.5".
            Assert.Equal("1.5 times", Fmt.Multiplier(1.5f));
            Assert.Equal("2 times", Fmt.Multiplier(2f));
        }

        [Fact]
        public void RichTextIsStrippedAndOnlyFlipCardsAreSilent()
        {
            // Strip removes tags, folds runs of spaces and newlines into one space and trims; an
            // unclosed tag is cut off to the end, and null gives an empty string.
            Assert.Equal("NOT FOR HEADS", MessageWatcher.Strip("  <color=#FF0000>NOT</color>\n FOR   HEADS "));
            Assert.Equal("a", MessageWatcher.Strip("a <b unclosed"));
            Assert.Equal("", MessageWatcher.Strip(null));

            Play();
            MessageManager messages = UnityEngine.Object.FindObjectOfType<MessageManager>();
            foreach (string m in new[] { "HEADS!!!", "HEADS", "<b>TAILS</b>", "HEADS! again", "TAILS!" })
                messages.ShowMessage(m);
            // Discards speech from loading the scene, so only what the next second of frames says
            // is compared.
            Heard();
            Wait(1);
            // Of the five messages only these two are spoken; the other three, tagged or not, stay
            // silent.
            Assert.Equal(new[] { "HEADS! again", "TAILS!" }, Heard());
        }

        /// <summary>
        /// Rebuilds its rows from Next on every Refresh, so a test can change the list and refresh
        /// to see how the cursor reacts.
        /// </summary>
        private sealed class ListScreen : WindowlessScreen
        {
            public List<ModRow> Next = new List<ModRow>();
            public override string Title { get { return "List"; } }
            protected override void BuildRows(List<ModRow> rows) { rows.AddRange(Next); }
        }

        private static ModRow Row(string label, string group = null, object tag = null)
        {
            return new ModRow { Label = label, Group = group, Tag = tag };
        }

        [Fact]
        public void CursorMovesStopAtTheEnds()
        {
            var s = new ListScreen();
            s.Refresh();
            // With no rows both moves fail and there is no current row; the MoveTo target here is
            // -1.
            Assert.False(s.Move(1));
            Assert.False(s.MoveTo(s.Count - 1));
            Assert.Null(s.Current);

            s.Next.AddRange(new[] { Row("a"), Row("b"), Row("c") });
            s.Refresh();
            // Moves stop at the ends instead of wrapping: from a, two steps reach c and a third
            // returns false.
            Assert.False(s.Move(-1));
            Assert.True(s.Move(1) && s.Move(1));
            Assert.False(s.Move(1));
            Assert.Equal("c", s.Current.Label);
        }

        [Fact]
        public void SectionJumpsGoToTheStartOfTheNextOrPreviousRun()
        {
            var s = new ListScreen();
            s.Next.AddRange(new[] { Row("a", "G1"), Row("b", "G1"), Row("c", "G2"), Row("d", "G3"), Row("e", "G3") });
            s.Refresh();
            s.MoveTo(4);
            // From e, in G3, a backward jump lands on c, the start of the previous run, not on d;
            // from a it returns false.
            Assert.True(s.JumpGroup(-1));
            Assert.Equal("c", s.Current.Label);
            Assert.True(s.JumpGroup(-1));
            Assert.Equal("a", s.Current.Label);
            Assert.False(s.JumpGroup(-1));
            // Forward jumps go a to c to d, then fail because G3 is the last run.
            Assert.True(s.JumpGroup(1) && s.JumpGroup(1));
            Assert.Equal("d", s.Current.Label);
            Assert.False(s.JumpGroup(1));
        }

        [Fact]
        public void RefreshKeepsTheCursorOnItsTagOrGoesToTheTop()
        {
            object t1 = new object(), t2 = new object();
            var s = new ListScreen();
            s.Next.AddRange(new[] { Row("one", tag: t1), Row("two", tag: t2) });
            s.Refresh();
            s.Move(1);
            // The untagged row pushes "two" to index 2; Refresh finds tag t2 there and moves the
            // cursor with it.
            s.Next.Insert(0, Row("new"));
            s.Refresh();
            Assert.Equal(2, s.Cursor);
            // This removes "two" itself, so its tag is gone and the cursor falls back to the top.
            s.Next.RemoveAt(2);
            s.Refresh();
            Assert.Equal(0, s.Cursor);
        }

        [Fact]
        public void ActivateSpeaksWhyARowCannotAct()
        {
            var s = new ListScreen();
            s.Next.Add(Row("info"));
            s.Next.Add(new ModRow { Label = "shut", Unavailable = () => "it is shut", Commit = () => { } });
            s.Next.Add(new ModRow { Label = "broken", Commit = () => { throw new InvalidOperationException("no"); } });
            s.Refresh();
            Heard();
            // A row with no Commit is only information, an Unavailable text blocks the commit and
            // is read out, and an exception from Commit is caught and reported without its
            // message.
            s.Activate();
            s.Move(1);
            s.Activate();
            s.Move(1);
            s.Activate();
            Assert.Equal(new[] { "info is information only.", "shut is unavailable. it is shut", "That action failed. See the log." }, Heard());
        }

        [Fact]
        public void PayoutIsBaseWorthTimesTheRoundedUpCombo()
        {
            // Before the game scene loads there is no payout to read, so even a streak of 1 gives
            // 0.
            Assert.Equal(0, GameBinding.PayoutForStreak(1));
            Play("money=0\nstreak=2\nflips=2\nlevels=0,0,0,0\n");
            Assert.Equal(0, GameBinding.PayoutForStreak(0));
            Assert.Equal(100, GameBinding.PayoutForStreak(1));
            Assert.Equal(200, GameBinding.PayoutForStreak(2));
            // With the saved streak of 2, the next heads makes a streak of 3, worth 300 cents.
            Assert.Equal(300, GameBinding.NextHeadsPayout());
        }

        [Fact]
        public void FlipLinesNameTheStreak()
        {
            Play("money=0\nstreak=3\nflips=3\nlevels=0,0,0,0\n");
            // A heads chance of 0 forces tails, so the line names the streak of 3 that was lost.
            Coin.flipHeadsChance = 0f;
            Press(KeyCode.DownArrow);
            Assert.Contains("Tails. Streak of 3 lost.", Press(KeyCode.Return));

            Play("money=0\nstreak=8\nflips=8\nlevels=0,0,0,0\n");
            Coin.flipHeadsChance = 1f;
            Press(KeyCode.DownArrow);
            // Return runs on a frame of its own so the coin is in the air when the flip is
            // committed; lines containing "ENDS IT" are filtered out before comparing.
            Engine.RunFrame(KeyCode.Return);
            CoinSim.CommitFlip();
            Assert.Equal(new[] { "Cannot flip: the coin is still in the air.", "Heads. Streak nine. One more wins it. Paid 26 dollars. Balance 26 dollars." },
                Press().Where(l => !l.Contains("ENDS IT")));
        }

        [Fact]
        public void SettleReportsAMismatchAndGivesUpOnACoinThatNeverLands()
        {
            Play();
            Coin.flipHeadsChance = 1f;
            Press(KeyCode.DownArrow);
            Engine.RunFrame(KeyCode.Return);
            // The coin was read as heads; it lands tails.
            typeof(CoinFlip).GetField("landsHeads", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Coin, false);
            Assert.Contains("Result unclear. The game says tails. Balance nothing.", Press());

            // A 30 second flip outlasts the 26 seconds of frames that follow, so the mod stops
            // waiting and says the payout is not confirmed.
            Coin.flipDuration = 30f;
            Press(KeyCode.Return);
            Wait(25);
            Assert.Equal(new[] { "The coin has not settled. Payout not confirmed." }, Heard());
        }

        [Fact]
        public void ShopRefusesMaxedUnreadableAndUnaffordableUpgrades()
        {
            Play("money=150\nstreak=0\nflips=1\nlevels=5,0,0,0\n");
            // A saved level of 5 maxes the first upgrade, and null costs leave the second
            // upgrade's price unreadable.
            Coin.metaManager.shopButtons[1].costs = null;
            Press(KeyCode.DownArrow, KeyCode.DownArrow);
            // Row text is label, state, unavailable, reason and position; Return on such a row
            // repeats only the label and reason.
            Assert.Equal("Heads chance, fully upgraded, unavailable, it is fully upgraded, 1 of 4", Press(KeyCode.Return).Last());
            Assert.Equal("Heads chance, fully upgraded is unavailable. it is fully upgraded", Press(KeyCode.Return).Single());
            Assert.Equal("Flip worth, price unknown, unavailable, its price cannot be read, 2 of 4", Press(KeyCode.DownArrow).Single());
            Assert.Equal("Flip worth, price unknown is unavailable. its price cannot be read", Press(KeyCode.Return).Single());

            ShopEntry speed = ShopSim.Capture().Entries[3];
            Coin.playerMoney.moneyInCents = 50;
            ShopSim.Buy(speed);
            // Buying with 50 cents against a 2 dollar price is refused and both amounts are
            // spoken.
            Assert.Equal(new[] { "Cannot afford Flip speed. It costs 2 dollars and you have 50 cents." }, Heard());
        }

        [Fact]
        public void HistoryClampsAtBothEndsAndRepeatAddsNothing()
        {
            Heard();
            Speech.Say("one");
            Speech.Say("two");
            // Repeat speaks "two" again but adds nothing to history, so the first walk back still
            // starts at "Newest. two".
            Speech.Repeat();
            Speech.HistoryWalk(1);
            Speech.HistoryWalk(1);
            Assert.Equal(new[] { "one", "two", "two", "Newest. two", "one" }, Heard());
            // Walking past either end clamps there, repeating the end line with its "Oldest." or
            // "Newest." prefix.
            for (int i = 0; i < 50; i++) Speech.HistoryWalk(1);
            Assert.StartsWith("Oldest. ", Heard().Last());
            for (int i = 0; i < 50; i++) Speech.HistoryWalk(-1);
            Assert.Equal("Newest. two", Heard().Last());
        }

        [Fact]
        public void SelfTestOnTheTitleScene()
        {
            // On the title scene the check passes and treats the missing coin scene as normal.
            Assert.True(SelfTest.RunAndSpeak());
            Assert.Equal("Self test passed. All 36 game members found. The coin scene is not loaded yet, which is normal on the title screen.",
                Heard().Last());
        }
    }
}
