/*
 * Plays through Game1 with a GameHarness to test the first start, the end of a game, the options
 * and calibration menus, the credits and saving, and also calls ScoreManager directly. Persistence
 * tests run a first harness, then open a second on the same SaveDir and check that the first one's
 * choices come back on the next start. ToOptions walks from the main menu to the options and moves
 * the highlight to a chosen entry. Some tests change shared static state, such as the full-version
 * flag, GameState.TwoPlayer and the ScoreManager singleton held in its "instance" field.
 * RankCountsOnlyHigherScoresOfTheSameLadder resets these in its finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;
using Highscores;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RocRider.Tests
{
    /// <summary>Jobs 3, 9, 11, 12, 13 and 14: first start, end of a game, options, calibrate, credits, save and load.</summary>
    public class SaveAndMenusTests
    {
        /// <summary>
        /// Fetches a component registered with Helpers.GameServices, such as the audio manager or
        /// game input.
        /// </summary>
        static T Service<T>() { return Helpers.GameServices.GetService<T>(); }

        /// <summary>Main menu → options, then moves the highlight down and right.</summary>
        static void ToOptions(GameHarness h, int downs = 0, int rights = 0)
        {
            h.ToMainMenu();
            // Two pushes down from the main menu reach the options entry. In the options, three
            // downs reach calibration, and three downs with one right reach the credits.
            h.Stick(0, -1);
            h.Stick(0, -1);
            h.Press(Buttons.A);
            Assert.True(h.RunUntil(() => h.AllWidgetsShown("OptionsMenu"), 300));
            for (int i = 0; i < downs; i++)
                h.Stick(0, -1);
            for (int i = 0; i < rights; i++)
                h.Stick(1, 0);
        }

        [Fact]
        public void FirstStartCalibratesOnceAndNotOnTheNextStart()
        {
            string dir;
            using (GameHarness h = new GameHarness())
            {
                dir = h.SaveDir;
                // On a fresh save directory, two A presses 40 frames apart must lead to the
                // calibration menu, and by then the score manager has loaded.
                h.Press(Buttons.A);
                h.Frames(40);
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("CalibrateMenu"), 300));
                Assert.True(ScoreManager.Instance.HasLoaded);
                h.Press(Buttons.B);
                Assert.True(h.RunUntil(() => !h.Has("CalibrateMenu"), 10));
            }
            // The second harness reuses the first one's save directory, and ten frames on the main
            // menu bring no calibration, so finishing it once was saved.
            using (GameHarness h = new GameHarness(dir))
            {
                h.ToMainMenu();
                h.Frames(10);
                Assert.False(h.Has("CalibrateMenu"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EndOfAGameShowsTheResultsAndSavesANamedEntryInTheFullVersion(bool fullVersion)
        {
            // The keyboard's answer comes from Console.In here, so the real input is kept and put
            // back in finally for later tests.
            TextReader stdin = Console.In;
            using (GameHarness h = new GameHarness())
            {
                GameHarness.SetFullVersion(fullVersion);
                h.ToMainMenu();
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.AllWidgetsShown("GameMenu"), 300));
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("GameState"), 300));
                h.Frames(5);
                ScoreManager.Instance.AddScore(4321, false);
                ScoreManager.Instance.SetLives(0);
                // With lives at 0, one hit ends the game and brings up the results menu within 30
                // frames.
                h.State<global::States.Game.GameState>().GetPlayer().GotHit(1);
                Assert.True(h.RunUntil(() => h.Has("EndGameMenu"), 30));

                object menu = h.States.First(s => s.GetType().Name == "EndGameMenu");
                List<string> texts = GameHarness.Field<List<TextSprite>>(menu, "texts").ConvertAll(t => GameHarness.Field<string>(t, "text"));
                // The score is shown as eight zero-padded digits, like the table rows.
                Assert.Contains("Score " + ScoreManager.Instance.GetScore().ToString("D08"), texts);
                // The demo always ranks 999, as GetRank returns before the full version is set,
                // while the full version ranks this first score 1.
                Assert.Contains(fullVersion ? "Rank 1 of 0" : "Rank 999 of 0", texts);

                try
                {
                    // The text typed into the keyboard prompt, ended by a newline.
                    Console.SetIn(new StringReader("Ace\n"));
                    h.Press(Buttons.A);
                    // the keyboard's answer may already have been taken, with the field cleared
                    GameHarness.Field<IAsyncResult>(GameHarness.Field<object>(Service<Input.GameInput>(), "inputManager"), "keyboardResult")?.AsyncWaitHandle.WaitOne(10000);
                    Assert.True(h.RunUntil(() => h.Has("MainMenu") && !h.Has("GameState") && !h.Has("EndGameMenu"), 120));
                }
                finally
                {
                    Console.SetIn(stdin);
                }
                h.Frames(5); // the main menu loads the save again
                string file = File.ReadAllText(Path.Combine(h.SaveDir, "Pixelosity_Container", "Pixelosity_Save"));
                // The save file is XML, and the name element shows up only when the full version
                // stored the entry.
                Assert.Equal(fullVersion, file.Contains("<name>Ace</name>"));
                // In the demo neither the top-score list nor the level scores gain an entry.
                Assert.Equal(fullVersion ? 1 : 0, ScoreManager.Instance.Container.getFullListSize(0));
                Assert.Equal(fullVersion ? 1 : 0, ScoreManager.Instance.SaveGameData.levelScores.Count);
            }
        }

        [Fact]
        public void OptionsTogglesActAtOnceAndSurviveARestart()
        {
            string dir;
            using (GameHarness h = new GameHarness())
            {
                dir = h.SaveDir;
                ToOptions(h);
                Audio.AudioManager audio = Service<Audio.AudioManager>();
                Assert.True(Service<Input.GameInput>().vibrateAllowed);
                // A on the first options entry turns the sound off at once.
                h.Press(Buttons.A);
                Assert.False(GameHarness.Field<bool>(audio, "soundEnabled"));
                h.Stick(0, -1);
                h.Press(Buttons.A);
                Assert.False(GameHarness.Field<bool>(audio, "musicEnabled"));
                // the music stays off when the window loses and regains the focus
                object platform = GameHarness.Field<object>(h, "platform");
                // Switching IsActive off and on again over two frames simulates losing and
                // regaining the window focus, and the music cue must still be paused afterwards.
                platform.GetType().GetProperty("IsActive").SetValue(platform, false);
                h.Frames(1);
                platform.GetType().GetProperty("IsActive").SetValue(platform, true);
                h.Frames(1);
                Assert.True(audio.CurrentCue.IsPaused);
                h.Stick(0, -1);
                // The third entry toggles vibration.
                h.Press(Buttons.A);
                Assert.False(Service<Input.GameInput>().vibrateAllowed);
                h.Press(Buttons.B);
                Assert.True(h.RunUntil(() => h.AllWidgetsShown("MainMenu"), 300));
            }
            // A restart on the same directory finds sound, music and vibration all still off.
            using (GameHarness h = new GameHarness(dir))
            {
                h.ToMainMenu();
                Assert.False(GameHarness.Field<bool>(Service<Audio.AudioManager>(), "soundEnabled"));
                Assert.False(GameHarness.Field<bool>(Service<Audio.AudioManager>(), "musicEnabled"));
                Assert.False(Service<Input.GameInput>().vibrateAllowed);
            }
        }

        [Fact]
        public void MusicCueStopsAndPausesWithTheComponentAndStoppedSoundsPlayAgain()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                Audio.AudioManager audio = Service<Audio.AudioManager>();
                Assert.True(h.RunUntil(() => audio.IsSongActive, 120));
                // Turning the component off pauses the current cue, and turning it back on resumes
                // it.
                audio.Enabled = false;
                Assert.True(audio.CurrentCue.IsPaused);
                audio.Enabled = true;
                Assert.False(audio.CurrentCue.IsPaused);

                // The cue is held in a local so it can still be checked after StopSong.
                Microsoft.Xna.Framework.Audio.Cue song = audio.CurrentCue;
                audio.StopSong();
                Assert.False(song.IsPlaying);

                audio.PlaySound("shoot", false);
                audio.StopAllSounds();
                // Sounds still play after StopAllSounds, and a new instance takes a slot in
                // playingSounds.
                audio.PlaySound("shoot", false);
                Assert.Contains(GameHarness.Field<Microsoft.Xna.Framework.Audio.SoundEffectInstance[]>(audio, "playingSounds"), s => s != null);

                // A new AudioManager is updated once, and the test passes only if this throws
                // nothing.
                new Audio.AudioManager(h.Game).Update(new Microsoft.Xna.Framework.GameTime());
            }
        }

        [Fact]
        public void CalibrationScaleIsSavedAndRestoredOnTheNextStart()
        {
            float scale;
            string dir;
            using (GameHarness h = new GameHarness())
            {
                dir = h.SaveDir;
                ToOptions(h, 3);
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("CalibrateMenu"), 10));
                // Holding LeftShoulder for 30 frames lowers the screen scale into the range 0.9 to
                // 0.96.
                Stubs.VirtualController.SetButton(0, Buttons.LeftShoulder, true);
                h.Frames(30);
                Stubs.VirtualController.SetButton(0, Buttons.LeftShoulder, false);
                scale = Helpers.Resolution.GetScale();
                Assert.InRange(scale, 0.9f, 0.96f);
                // A confirms the scale and returns to the options.
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => !h.Has("CalibrateMenu") && h.Has("OptionsMenu"), 10));
            }
            using (GameHarness h = new GameHarness(dir))
            {
                h.ToMainMenu();
                // The next start restores exactly the saved value.
                Assert.Equal(scale, Helpers.Resolution.GetScale());
            }
        }

        [Fact]
        public void CreditsScrollAndReturnToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                ToOptions(h, 3, 1);
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("CreditsMenu"), 300));
                TextSprite first = GameHarness.Field<List<TextSprite>>(h.States.First(s => s.GetType().Name == "CreditsMenu"), "credits")[0];
                // The first credit line's Y falls as the credits scroll up the screen.
                float y = first.Y;
                h.Frames(10);
                Assert.True(first.Y < y);
                // A ends the credits and goes back to the main menu, not to the options.
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.AllWidgetsShown("MainMenu") && !h.Has("CreditsMenu"), 300));
            }
        }

        [Fact]
        public void RankCountsOnlyHigherScoresOfTheSameLadder()
        {
            System.Reflection.FieldInfo instance = typeof(ScoreManager).GetField("instance", GameHarness.Any);
            // Setting the static field to null makes Instance build a new ScoreManager with empty
            // save data.
            instance.SetValue(null, null);
            try
            {
                ScoreManager scores = ScoreManager.Instance;
                scores.SaveGameData.levelScores.Add(0, new PlayData { score = 500, twoPlayer = false });
                scores.SaveGameData.levelScores.Add(1, new PlayData { score = 300, twoPlayer = false });
                scores.SaveGameData.levelScores.Add(2, new PlayData { score = 900, twoPlayer = true });
                scores.totalScore = 400;
                // Not the full version, so the rank is 999 whatever the scores.
                Assert.Equal(999, scores.GetRank());

                GameHarness.SetFullVersion(true);
                // The 1p ladder holds 500 and 300, and only 500 beats 400, so the rank is 2. The
                // two-player 900 is not counted.
                Assert.Equal(2, scores.GetRank());
                global::States.Game.GameState.TwoPlayer = true;
                // On the 2p ladder only 900 beats 400, so the rank is again 2.
                Assert.Equal(2, scores.GetRank());
                scores.totalScore = 900;
                // 900 is not higher than itself, so nothing beats it and the rank is 1. Back on
                // the 1p ladder, 500 and 300 are both lower, so it stays 1.
                Assert.Equal(1, scores.GetRank());
                global::States.Game.GameState.TwoPlayer = false;
                Assert.Equal(1, scores.GetRank());
            }
            finally
            {
                GameHarness.SetFullVersion(false);
                global::States.Game.GameState.TwoPlayer = false;
                instance.SetValue(null, null);
            }
        }

        [Fact]
        public void SettingsFileRoundTripsWithTheTopScoreLists()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                GameHarness.SetFullVersion(true);
                ScoreManager scores = ScoreManager.Instance;
                scores.totalScore = 700;
                // AddEntry stores totalScore under the given name, on the ladder chosen by
                // TwoPlayer: 700 for one player, then 800 for two.
                scores.AddEntry("Solo");
                global::States.Game.GameState.TwoPlayer = true;
                scores.totalScore = 800;
                scores.AddEntry("Pair");
                global::States.Game.GameState.TwoPlayer = false;
                scores.SetSound(false);
                scores.SetScreenScale(0.9f);
                scores.Save();

                // Dropping the singleton and loading again reads everything back from the file
                // written by Save.
                GameHarness.SetField(scores, "instance", null);
                ScoreManager loaded = ScoreManager.Instance;
                loaded.game1 = h.Game;
                loaded.Load();
                Assert.True(loaded.HasLoaded);
                Assert.False(loaded.SaveGameData.soundOn);
                Assert.Equal(0.9f, Helpers.Resolution.GetScale());
                // Level scores come back in the order they were added, and key 1 keeps its
                // two-player flag.
                Assert.Equal(new[] { "Solo", "Pair" }, loaded.SaveGameData.levelScores.Values.Select(p => p.name));
                Assert.True(loaded.SaveGameData.levelScores[1].twoPlayer);
                TopScoreEntry[] row = new TopScoreEntry[1];
                loaded.Container.fillPageFromFullList(1, 0, row);
                // List 1 of the container holds the two-player entry, and list 0 holds only
                // "Solo".
                Assert.Equal(new object[] { "Pair", 800 }, new object[] { row[0].Name, row[0].Score });
                Assert.Equal(1, loaded.Container.getFullListSize(0));

                // an entry made before anything loaded still reaches the local list
                GameHarness.SetField(loaded, "instance", null);
                ScoreManager unloaded = ScoreManager.Instance;
                unloaded.game1 = h.Game;
                // This manager never loaded, yet AddEntry still puts "Early" under key 0.
                unloaded.AddEntry("Early");
                Assert.Equal("Early", unloaded.SaveGameData.levelScores[0].name);
            }
        }
    }
}
