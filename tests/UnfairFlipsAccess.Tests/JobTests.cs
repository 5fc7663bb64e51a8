using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace UnfairFlipsAccess.Tests
{
    // One test a job of ../shared/jobs.md, through the plugin as the host joins it.
    public class JobTests : ModRun
    {
        /// <summary>
        /// True only while a prefix owned by this plugin's Guid sits on the method; patches by
        /// other owners do not count.
        /// </summary>
        private static bool Patched(MethodBase m)
        {
            Patches p = Harmony.GetPatchInfo(m);
            return p != null && p.Prefixes.Any(x => x.owner == Plugin.Guid);
        }

        [Fact]
        public void LoadAndUnload()
        {
            MethodBase unlock = AccessTools.Method(typeof(CoinFlip), "UnlockCheevo");
            MethodBase wipe = AccessTools.Method(typeof(MetaManager), "WipeGame");
            // The load line is the only thing spoken so far.
            Assert.StartsWith("Unfair Flips access 0.3.0 loaded.", Heard().Single());
            Assert.True(Patched(unlock) && Patched(wipe));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<AccessBehaviour>());

            // Destroying the host's object must remove both prefixes and log the behaviour's end
            // as the last line.
            UnityEngine.Object.Destroy(Manager);
            Assert.False(Patched(unlock) || Patched(wipe));
            Assert.EndsWith("AccessBehaviour destroyed.", File.ReadAllLines(LogPath).Last());
        }

        [Fact]
        public void SceneBindingAndSceneChange()
        {
            // Drops the load line.
            Heard();
            Assert.Equal(new[] { "The game is not loaded yet." }, Press(KeyCode.Alpha1));
            Assert.Equal(new[] { "Coin, 2 rows.", "Actions, Coin not loaded, unavailable, the game scene is not ready, 1 of 2" },
                Press(KeyCode.DownArrow));
            Press(KeyCode.DownArrow, KeyCode.Return);

            Play();
            Assert.Equal(new[] { "You are on the main screen. Nothing to go back to." }, Press(KeyCode.Backspace));
            // Back on the root, where the cursor was left.
            Assert.Equal(new[] { "Coin, 9 rows.", "More, Settings, 9 of 9" }, Press(KeyCode.DownArrow));
        }

        [Fact]
        public void CoinScreenReadingAndNavigation()
        {
            Play();
            // Binding must leave the game's UI selection empty.
            Assert.Null(EventSystem.current.currentSelectedGameObject);
            Heard();
            // The first arrow after a bind gives the screen's title and row count before the row.
            Assert.Equal(new[] { "Coin, 9 rows.", "Actions, Flip the coin, 1 of 9" }, Press(KeyCode.UpArrow));
            // Moves stop at the ends and say so rather than wrapping.
            Assert.Equal("Top.", Press(KeyCode.UpArrow).Single());
            Assert.Equal("Upgrades, none affordable yet, 2 of 9", Press(KeyCode.DownArrow).Single());
            // Right and Left jump between sections, one section at a time.
            Assert.Equal("Last flip, Last result: none yet this session, 3 of 9", Press(KeyCode.RightArrow).Single());
            Assert.Equal("Your numbers, Money: nothing, 4 of 9", Press(KeyCode.RightArrow).Single());
            Assert.Equal("Last flip, Last result: none yet this session, 3 of 9", Press(KeyCode.LeftArrow).Single());
            Assert.Equal("Actions, Flip the coin, 1 of 9", Press(KeyCode.LeftArrow).Single());
            Assert.Equal("First section.", Press(KeyCode.LeftArrow).Single());
            Assert.Equal("More, Settings, 9 of 9", Press(KeyCode.End).Single());
            Assert.Equal("Bottom.", Press(KeyCode.DownArrow).Single());
            Assert.Equal("Last section.", Press(KeyCode.RightArrow).Single());
            Assert.Equal("Actions, Flip the coin, 1 of 9", Press(KeyCode.Home).Single());
            Assert.StartsWith("Flips once. Heads pays 1 dollar at your current streak of 0", Press(KeyCode.I).Single());
            Assert.StartsWith("Coin. Actions. Flip the coin. Upgrades, none affordable yet. Last flip.", Press(KeyCode.A).Single());
            Assert.Equal("You are on the main screen. Nothing to go back to.", Press(KeyCode.Backspace).Single());
        }

        [Fact]
        public void FlipFromTheMod()
        {
            Play();
            // With chance 1 the flip comes out heads, which the lines below rely on.
            Coin.flipHeadsChance = 1f;
            Press(KeyCode.DownArrow);
            // The second Return comes while the coin is still in the air, so its refusal is spoken
            // first and the first flip's result follows.
            string[] heard = Press(KeyCode.Return, KeyCode.Return);
            Assert.Equal("Flip the coin is unavailable. the coin is still in the air", heard[0]);
            Assert.Contains("Heads. Streak 1. Paid 1 dollar. Balance 1 dollar.", heard);
            // 1 dollar is 100 cents.
            Assert.Equal(100, Coin.playerMoney.moneyInCents);

            Coin.flipHeadsChance = 0f;
            Assert.Contains("Tails.", Press(KeyCode.Return));
            // The refused Return is not counted: two flips, not three.
            Assert.Equal(2, Coin.GetNumFlips());
        }

        [Fact]
        public void FlipByTheGamesOwnSpaceKey()
        {
            Play();
            Coin.flipHeadsChance = 1f;
            // The game's own Space flip is announced as well.
            Assert.Contains("Heads. Streak 1. Paid 1 dollar. Balance 1 dollar.", Press(KeyCode.Space));
        }

        [Fact]
        public void StatusLine()
        {
            Play();
            Coin.flipHeadsChance = 1f;
            Press(KeyCode.Space);
            // At streak 1 the next heads is the second, paying 2 dollars.
            Assert.Equal(new[] { "Last was heads. Money 1 dollar. Streak 1. Odds 100 percent. Next heads pays 2 dollars." },
                Press(KeyCode.S));
        }

        [Fact]
        public void QuickFactsOnTheNumberKeys()
        {
            // Money is in cents: 12345 is 123 dollars 45 cents. Five heads chance levels give 50 +
            // 5 × 5 = 75 percent, and at streak 3 the next heads is the fourth, paying 4 dollars.
            Play("money=12345\nstreak=3\nflips=7\nlevels=5,0,0,0\n");
            Heard();
            Assert.Equal("Money 123 dollars 45 cents.", Press(KeyCode.Alpha1).Single());
            // The keypad digits give the same facts as the top row.
            Assert.Equal("Money 123 dollars 45 cents.", Press(KeyCode.Keypad1).Single());
            // Ten heads in a row win: 3 + 7.
            Assert.Equal("Streak 3. 7 more heads to win.", Press(KeyCode.Alpha2).Single());
            Assert.Equal("Heads chance 75 percent.", Press(KeyCode.Alpha3).Single());
            Assert.Equal("The next heads pays 4 dollars.", Press(KeyCode.Alpha4).Single());
            Assert.Equal("Total flips 7.", Press(KeyCode.Alpha5).Single());
            // Flips from the save are not counted as this session's.
            Assert.Equal("Nothing has been flipped yet this session.", Press(KeyCode.Alpha6).Single());
            // The maxed upgrade is counted as fully bought, not as affordable.
            Assert.Equal("Money 123 dollars 45 cents. 3 of 4 upgrades affordable, 1 fully bought."
                + " Down arrow to Upgrades and press Enter to open them.", Press(KeyCode.Alpha7).Single());
        }

        [Fact]
        public void RepeatAndSpeechHistory()
        {
            Play();
            Press(KeyCode.Alpha1, KeyCode.Alpha5);
            Heard();
            // R repeats the newest line, and the repeat is not added to history.
            Assert.Equal("Total flips 0.", Press(KeyCode.R).Single());
            // The first step back says "Newest." with the newest line; stepping forward at the
            // newest stays there.
            Assert.Equal("Newest. Total flips 0.", Press(KeyCode.LeftBracket).Single());
            Assert.Equal("Money nothing.", Press(KeyCode.LeftBracket).Single());
            Assert.Equal("Newest. Total flips 0.", Press(KeyCode.RightBracket).Single());
            Assert.Equal("Newest. Total flips 0.", Press(KeyCode.RightBracket).Single());
        }

        [Fact]
        public void KeyList()
        {
            Heard();
            string help = Press(KeyCode.H).Single();
            Assert.StartsWith("Unfair Flips Access keys.", help);
            // Opens Settings and goes to its third row, which speaks the same key list as H.
            Press(KeyCode.DownArrow, KeyCode.End, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow);
            Assert.Equal(new[] { help }, Press(KeyCode.Return));
        }

        [Fact]
        public void GameMessages()
        {
            // Loads the scene without Play's one-second wait.
            SceneManager.LoadScene(GameScene.Name, GameScene.Build);
            MessageManager messages = UnityEngine.Object.FindObjectOfType<MessageManager>();
            messages.ShowMessage("<b>Welcome</b> back");
            Wait(2);
            Coin.flipHeadsChance = 1f;
            var heard = Press(KeyCode.Space).ToList();
            messages.ShowMessage("<color=#FF0000>NOT</color>  FOR <b>HEADS</b>");
            Wait(4);
            heard.AddRange(Heard());
            // The achievement is spoken exactly once.
            Assert.Equal(1, heard.Count(l => l == "Achievement FIRST_FLIP"));
            // Tags are stripped and the double space is collapsed.
            Assert.Equal(1, heard.Count(l => l == "NOT FOR HEADS"));
            // The welcome line is never spoken, and neither is the HEADS! flip card.
            Assert.DoesNotContain(heard, l => l.Contains("Welcome") || l.Contains("HEADS!"));
        }

        [Fact]
        public void EndingsAndWipes()
        {
            // At streak 9 one heads makes ten, the ending.
            Play("money=500\nstreak=9\nflips=20\nlevels=0,0,0,0\n");
            Coin.flipHeadsChance = 1f;
            Press(KeyCode.DownArrow);
            string[] heard = Press(KeyCode.Return);
            Assert.Contains(heard, l => l.StartsWith("Your coin") && l.EndsWith(" That is the ending. Ten heads in a row, and the save has been reset."));
            Assert.Contains("Heads. Ten in a row. That is the ending. No payout was recorded. Balance nothing.", heard);
            // A wipe caused by the ending gives no warning.
            Assert.DoesNotContain(heard, l => l.StartsWith("Warning."));
            Assert.False(File.Exists(MetaManager.SavePath));

            // After the ending a Game over row sits at the top, making 10 rows.
            Assert.StartsWith("Game over, The game is over. Your coin", Press(KeyCode.Home).Single());
            Assert.Equal("Actions, Flip the coin, unavailable, the game has ended, 2 of 10", Press(KeyCode.DownArrow).Single());
            Assert.Equal("Flip the coin is unavailable. the game has ended", Press(KeyCode.Return).Single());

            // A wipe that no ending explains is a warning.
            Play();
            Heard();
            // Calls the game's wipe directly, with no ending behind it.
            Coin.metaManager.WipeGame();
            Assert.Equal(new[] { "Warning. The save file has been wiped and the game reset." }, Heard());
        }

        [Fact]
        public void Upgrades()
        {
            // 1000 cents is 10 dollars; the first level costs 3, leaving 7 dollars, or 700 cents.
            Play("money=1000\nstreak=0\nflips=1\nlevels=0,0,0,0\n");
            Press(KeyCode.DownArrow);
            Assert.Equal("Upgrades, 4 affordable of 4, 2 of 9", Press(KeyCode.DownArrow).Single());
            Assert.Equal(new[] { "Upgrades, 4 rows.", "Heads chance, 3 dollars, level 0 of 5, 1 of 4" }, Press(KeyCode.Return));
            Assert.Equal("Bought Heads chance. Level 1 of 5. Spent 3 dollars. Balance 7 dollars.", Press(KeyCode.Return).Single());
            // One level raises heads chance from 0.5 to 0.55.
            Assert.Equal(0.55f, Coin.flipHeadsChance, 3);
            Assert.Equal(700, Coin.playerMoney.moneyInCents);

            Coin.playerMoney.moneyInCents = 0;
            // The next level costs 8 dollars, and with nothing left all 8 are missing.
            Assert.Equal("Heads chance, 8 dollars, level 1 of 5 is unavailable. you need 8 dollars more", Press(KeyCode.Return).Single());
            // Back on the root, the cursor is on the Upgrades row, which now has nothing
            // affordable.
            Assert.Equal(new[] { "Coin.", "Actions, Upgrades, none affordable yet, 2 of 9" }, Press(KeyCode.Backspace));
        }

        [Fact]
        public void Settings()
        {
            Play();
            Press(KeyCode.DownArrow, KeyCode.End);
            Assert.Equal(new[] { "Settings, 5 rows.", "Sound: on, 1 of 5" }, Press(KeyCode.Return));
            Assert.Equal("Sound off.", Press(KeyCode.Return).Single());
            // Last, because the arrow first speaks the row.
            Assert.Equal("Save requested.", Press(KeyCode.DownArrow, KeyCode.Return).Last());
            Assert.True(File.Exists(MetaManager.SavePath));

            // Quitting takes a second Return; the first only warns.
            Assert.Contains("Press Enter again to quit. Progress is saved.", Press(KeyCode.End, KeyCode.Return));
            Assert.False(Engine.QuitRequested);
            Press(KeyCode.Return);
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void SelfTestFromSettings()
        {
            Play();
            // End, then Up, lands on the fourth of Settings' five rows, the self test.
            Press(KeyCode.DownArrow, KeyCode.End, KeyCode.Return, KeyCode.End, KeyCode.UpArrow);
            Assert.Equal("Self test passed. All 36 game members found. The coin scene is loaded and ready.",
                Press(KeyCode.Return).Single());
        }
    }
}
