using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnfairFlipsAccess.Windowless
{
    // The settings screen is made of the game's own buttons, found in the scene and pressed from
    // the rows below, plus the mod's key list and self test.
    internal sealed class SettingsSnapshot
    {
        public AudioButton Audio;
        public QuitButton Quit;
        public bool SoundOn;
        public bool MetaReady;
    }

    internal static class SettingsSim
    {
        public static SettingsSnapshot Capture()
        {
            var s = new SettingsSnapshot();
            try
            {
                s.Audio = FindOne<AudioButton>();
                s.Quit = FindOne<QuitButton>();
                s.SoundOn = SoundOn(s.Audio);
                // Save is guarded on Meta alone; the row does not read it again when pressed.
                s.MetaReady = GameBinding.Meta != null;
            }
            catch (Exception e) { ModLog.Error("SettingsSim.Capture", e); }
            return s;
        }

        // Reads the game's audioEnabled flag by reflection, so the row can say what it is about
        // to turn off, which the player cannot see for themselves.
        public static bool SoundOn(AudioButton b)
        {
            if (b == null) return false;
            try
            {
                // The field lookup is cached after the first success; if it is not found, it is
                // looked up again on the next call.
                if (_fAudioEnabled == null)
                    _fAudioEnabled = typeof(AudioButton).GetField("audioEnabled",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // A missing field, a missing button or any failure reads as sound off.
                return _fAudioEnabled != null && (bool)_fAudioEnabled.GetValue(b);
            }
            catch { return false; }
        }

        private static FieldInfo _fAudioEnabled;

        private static T FindOne<T>() where T : UnityEngine.Object
        {
            // Returns the first match only; with no match it is null and the rows that need the
            // button become unavailable.
            try { return UnityEngine.Object.FindObjectOfType<T>(); }
            catch { return null; }
        }
    }

    internal sealed class WindowlessSettingsScreen : WindowlessScreen
    {
        // Row tags. The QuitButton press flow is two presses; the sound toggle reads the new
        // state after the game has updated it.
        private const string TagSound    = "row.sound";
        private const string TagSave     = "row.save";
        private const string TagQuit     = "row.quit";
        private const string TagKeys     = "row.keys";
        private const string TagSelfTest = "row.selftest";

        public override string Title { get { return "Settings"; } }

        protected override void BuildRows(List<ModRow> rows)
        {
            SettingsSnapshot s = SettingsSim.Capture();

            // ----- The game's own sound setting -----
            rows.Add(new ModRow
            {
                Tag = TagSound,
                Label = "Sound: " + (s.SoundOn ? "on" : "off"),
                Detail = delegate
                {
                    return "Enter toggles the game's sound. This is the game's own setting, not the mod's -- speech is unaffected either way.";
                },
                Unavailable = delegate { return s.Audio == null ? "the sound button is not loaded" : null; },
                Commit = delegate
                {
                    // Read before and after, so the spoken result is what the game actually did,
                    // including a click that changed nothing.
                    bool before = SettingsSim.SoundOn(s.Audio);
                    try { s.Audio.Click(); }
                    catch (Exception e) { ModLog.Error("AudioButton.Click", e); Speech.Say("That did not work.", true); return; }
                    bool after = SettingsSim.SoundOn(s.Audio);
                    Speech.Say(after == before ? "The sound setting did not change." : "Sound " + (after ? "on" : "off") + ".", true);
                },
            });

            // ----- Save -----
            // Guarded on the save manager being loaded.
            rows.Add(new ModRow
            {
                Tag = TagSave,
                Label = "Save game",
                Detail = delegate
                {
                    return "Writes the save file now. The game already saves automatically after every flip.";
                },
                Unavailable = delegate { return s.MetaReady ? null : "the save manager is not loaded"; },
                Commit = delegate
                {
                    long money = GameBinding.MoneyInCents();
                    GameBinding.SaveGame();
                    ModLog.Info("SaveGame() called at money=" + money);
                    Speech.Say("Save requested.", true);
                },
            });

            // ----- Key list -----
            rows.Add(new ModRow
            {
                Tag = TagKeys,
                Label = "Read the key list",
                Detail = delegate { return "The same list the H key speaks from anywhere."; },
                Commit = delegate { AccessBehaviour.SpeakHelp(); },
            });

            // ----- Self test -----
            // Runs immediately, because the player is here because something may be wrong and the
            // whole point is to get an answer out of it without needing to read a log file.
            rows.Add(new ModRow
            {
                Tag = TagSelfTest,
                Label = "Run the self test",
                Detail = delegate
                {
                    return "Checks that every game member the mod reads still exists, and reports how many passed. Run this first if the mod has gone quiet after a game update.";
                },
                Commit = delegate { SelfTest.RunAndSpeak(); },
            });

            // ----- Quit -----
            // QuitButton.Click() is the game's own two-press confirmation. Pressed once it speaks
            // and arms; the user can press again at once, or go away.
            rows.Add(new ModRow
            {
                Tag = TagQuit,
                Label = "Quit the game",
                Detail = delegate
                {
                    return "The game asks for a second press to confirm. Progress is saved automatically.";
                },
                Unavailable = delegate { return s.Quit == null ? "the quit button is not loaded" : null; },
                Commit = delegate
                {
                    try
                    {
                        // s.Quit is the button found at the last Refresh; Activate refreshes after
                        // each press, so the second press uses a freshly found button.
                        s.Quit.Click();
                        Speech.Say("Press Enter again to quit. Progress is saved.", true);
                    }
                    catch (Exception e)
                    {
                        ModLog.Error("QuitButton.Click", e);
                        Speech.Say("That did not work.", true);
                    }
                },
            });
        }
    }

}
