/*
 * Tracks the running game's score, combos, lives and powerups for up to two players, and persists
 * settings, local score history and an online highscore container through an EasyStorage save
 * device. A lazily created singleton owns one SaveGameData, and the settings setters both write
 * into it and push the value to the live input and audio services. Save packs the highscore
 * container into its byte buffer and writes the whole object as XML; Load reverses this, rebuilds
 * the container and sets HasLoaded. NewGame has to be called between games to zero the per-game
 * counters.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using EasyStorage;
using Highscores;
namespace Highscores
{
    class ScoreManager
    {
        public SaveGameData SaveGameData
        {

            get { return saveData; }
        }

        int player1Combo = 0;
        int player2Combo = 0;
        int player1MaxCombo = 0;
        int player2MaxCombo = 0;
        int lives = 0;
        int player1Powerups = 0;
        int player2Powerups = 0;
        public int totalScore = 0;
        /// <summary>
        /// Next score milestone to announce; AddScore explains how it advances.
        /// </summary>
        int scoreDivider = 100000;
        int player1Score = 0;
        int player2Score = 0;
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));


        /// <summary>
        /// Has to be assigned before Save or Load is called.
        /// </summary>
        public static IAsyncSaveDevice saveDevice;

        private static string saveFileName = "Pixelosity_Save";
        private static string containerName = "Pixelosity_Container";
        private static string highscoreName = "Pixelosity_OnlineHighscores";

        protected static ScoreManager instance = null;

        private SaveGameData saveData;
        private TopScoreListContainer container;
        /// <summary>
        /// Set only after Load has read a save or set up defaults; MainMenu waits on it before the
        /// first-run calibration or the menu music.
        /// </summary>
        public bool HasLoaded = false;

        /// <summary>
        /// Has to be set before AddEntry, which reads the signed-in player from it.
        /// </summary>
        public RocRider.Game1 game1 = null;
        /// <summary>
        /// Created on first access and shared by every caller; the protected constructor stops
        /// construction from outside the class and its subclasses.
        /// </summary>
        public static ScoreManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ScoreManager();
                }
                return instance;
            }
        }

        protected ScoreManager()
        {
            saveData = new SaveGameData();
        }

        /// <summary>
        /// Each settings setter records the value for the next Save and applies it to the running
        /// service at once.
        /// </summary>
        public void SetVibration(bool enabled)
        {
            saveData.vibrateOn = enabled;
            Helpers.GameServices.GetService<Input.GameInput>().vibrateAllowed = enabled;
        }

        public void SetSound(bool enabled)
        {
            saveData.soundOn = enabled;
            Helpers.GameServices.GetService<Audio.AudioManager>().SoundEnabled = enabled;
        }

        public void SetMusic(bool enabled)
        {
            saveData.musicOn = enabled;
            Helpers.GameServices.GetService<Audio.AudioManager>().MusicEnabled = enabled;
        }

        public void SetScreenScale(float scale)
        {
            saveData.screenScale = scale;
        }

        /// <summary>
        /// Announces at most once per call, even if a large award passes several milestones. The
        /// divider steps by 100000, plus an extra 400000 once it exceeds 500000, so announcements
        /// come above 100000, 200000, 300000, 400000, 500000, then 1000000, 1500000, 2000000. A
        /// total exactly equal to the divider does not trigger one.
        /// </summary>
        public void AddScore(int points, bool player2)
        {
            totalScore += points;

            if (totalScore > scoreDivider)
            {
                Helpers.GameServices.GetService<Hud.Hud>().Announce("Over " + scoreDivider + "!", -1f, false);
                scoreDivider += 100000;
                if (scoreDivider > 500000)
                {
                    scoreDivider += 400000;
                }
            }
            if (player2)
            {
                player2Score += points;
            }
            else
            {
                player1Score += points;
            }
        }

        public int GetPlayer1Score()
        {
            return player1Score;
        }

        public int GetPlayer2Score()
        {
            return player2Score;
        }

        /// <summary>
        /// At five or more lives, an extra life becomes ten combo for each player instead.
        /// </summary>
        public void AddLive()
        {
            if (lives >= 5)
            { 
                AddCombo(10, false);
                AddCombo(10, true);
            }
            else
            {
                lives++;
                Helpers.GameServices.GetService<Hud.Hud>().Announce("Life gained", -1f, false);
            }
        }

        public void DecreaseLive()
        {
            lives--;
            Helpers.GameServices.GetService<Hud.Hud>().Announce("Life lost", -1f, false);
        }

        public void SetLives(int val)
        {
            lives = val;
        }

        public int GetLives()
        {
            return lives;
        }

        /// <summary>
        /// Keeps each player's highest combo of the game; the maximum is only raised, and goes back
        /// to zero only in NewGame.
        /// </summary>
        public void SetCombo(int combo, bool player2)
        {
            if (player2)
            {
                player2Combo = combo;
                if (player2Combo > player2MaxCombo)
                {
                    player2MaxCombo = player2Combo;
                }
            }
            else
            {
                player1Combo = combo;
                if (player1Combo > player1MaxCombo)
                {
                    player1MaxCombo = player1Combo;
                }
            }
        }

        public int GetNumUps(bool player2)
        {
            if (player2)
            {
                return player2Powerups;
            }
            return player1Powerups;
        }

        public void AddPowerup(bool player2)
        {
            if (player2)
            {
                player2Powerups++;
            }
            else
            {
                player1Powerups++;
            }

        }

        public void SetNumUps(int count, bool player2)
        {
            if (player2)
            {
                player2Powerups = count;
            }
            else
            {
                player1Powerups = count;
            }
        }

        /// <summary>
        /// Goes through SetCombo so the maximum combo is updated as well.
        /// </summary>
        public void AddCombo(int amount, bool player2)
        {
            if (player2)
            {
                SetCombo(player2Combo + amount, player2);
            }
            else
            {
                SetCombo(player1Combo + amount, player2);
            }
        }

        public int GetCombo(bool player2)
        {
            if (player2)
            {
                return player2Combo;
            }
            return player1Combo;
        }

        public int GetMaxCombo(bool player2)
        {
            if (player2)
            {
                return player2MaxCombo;
            }
            return player1MaxCombo;
        }

        public int GetScore()
        {

            return this.totalScore;

        }

        public int GetTotalScoresSubmitted()
        {
            return saveData.levelScores.Count;

        }

        /// <summary>
        /// Trial mode always reports 999. Otherwise rank is one plus the number of saved scores
        /// from the same mode (one or two player) strictly above the current total: saved
        /// single-player 5000 and 3000 with a total of 4000 give rank 2, and a tie doesn't lower
        /// the rank.
        /// </summary>
        public int GetRank()
        {
            if (Guide.IsTrialMode)
            {
                return 999;
            }

            int rank = 1;

            foreach (System.Collections.Generic.KeyValuePair<int, PlayData> entry in saveData.levelScores)
            {
                if ((entry.Value.twoPlayer == States.Game.GameState.TwoPlayer) && (entry.Value.score > this.totalScore))
                {
                    rank++;
                }
            }
            return rank;
        }

        /// <summary>
        /// Passed to saveDevice.Save as the stream writer. Packs the container into the
        /// preallocated highscoreFile array in place, then clears firstStartup so the written XML
        /// records that the first run is over.
        /// </summary>
        void SerializeData(Stream stream)
        {
            if (container != null)
            {
                using (MemoryStream m = new MemoryStream(saveData.highscoreFile))
                {
                    BinaryWriter output = new BinaryWriter(m);
                    container.save(output);
                }
            }
            saveData.firstStartup = false;
            serializer.Serialize(stream, saveData);
        }
        /// <summary>
        /// Passed to saveDevice.Load. Replaces saveData wholesale, reapplies vibration, music,
        /// sound and screen scale, then rebuilds the container: a nonzero first character in the
        /// buffer means saved data, and a zero means a new container is built from 2 and 100.
        /// </summary>
        void DeserializeData(Stream stream)
        {
            saveData = serializer.Deserialize(stream) as SaveGameData;
            this.SetVibration(saveData.vibrateOn);
            Helpers.GameServices.GetService<Audio.AudioManager>().MusicEnabled = saveData.musicOn;
            Helpers.GameServices.GetService<Audio.AudioManager>().SoundEnabled = saveData.soundOn;

            Helpers.Resolution.SetScale(saveData.screenScale);
            using (MemoryStream m = new MemoryStream(saveData.highscoreFile))
            {
                BinaryReader input = new BinaryReader(m);
                if (input.PeekChar() != 0)
                {
                    container = new TopScoreListContainer(input);
                }
                else
                {
                    container = new TopScoreListContainer(2, 100);
                }
            }
            HasLoaded = true;
        }

        /// <summary>
        /// Resets every per-game counter, the milestone divider included; saved data and the
        /// highscore container are left as they are.
        /// </summary>
        public void NewGame()
        {
            player1Combo = 0;
            player2Combo = 0;
            player1MaxCombo = 0;
            player2MaxCombo = 0;
            player1Powerups = 0;
            player2Powerups = 0;
            player1Score = 0;
            player2Score = 0;
            lives = 0;
            totalScore = 0;
            scoreDivider = 100000;

        }

        /// <summary>
        /// Does nothing in trial mode. Otherwise records the current total twice: in the online
        /// container, with the gamertag or "Guest" and under list 1 for two-player games or 0
        /// otherwise, and in the local levelScores.
        /// </summary>
        public void AddEntry(string name)
        {
            if (Guide.IsTrialMode)
            {
                return;
            }

            RocRider.Game1.PromptPlayerSignIn = true;
            String gamerName = "Guest";
            if (game1.XboxPlayer != null)
            {
                gamerName = game1.XboxPlayer.Gamertag;
            }
            
            int listIndex = 0;
            if (States.Game.GameState.TwoPlayer)
            {
                listIndex = 1;
            }
            TopScoreEntry entry = new TopScoreEntry(gamerName, name, totalScore);
            if (container != null)
            {
                container.addEntry(listIndex, entry, RocRider.Game1.SyncManager);
            }
            // The key starts at the entry count and steps past any key already taken: keys {0, 2}
            // give a count of 2, 2 is taken, so 3 is used.
            int index = saveData.levelScores.Count;
            PlayData newData = new PlayData();
            newData.name = name;
            newData.score = totalScore;
            newData.twoPlayer = States.Game.GameState.TwoPlayer;
            while(saveData.levelScores.ContainsKey(index))
            {
                index++;
            }
            saveData.levelScores.Add(index, newData);
        }

        /// <summary>
        /// Opens a storage container synchronously by blocking on the async handle until the open
        /// completes.
        /// </summary>
        StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Open a storage container.
            IAsyncResult result = storageDevice.BeginOpenContainer(saveGameName, null, null);
            
            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            StorageContainer storageContainer = storageDevice.EndOpenContainer(result);

            // Close the wait handle.
            result.AsyncWaitHandle.Close();

            return storageContainer;
        }
        /// <summary>
        /// Failures are written to the console and never thrown to the caller.
        /// </summary>
        public void Save()
        {
            
            try
            {
                if (saveDevice.IsReady)
                {
                    saveDevice.Save(containerName, saveFileName, SerializeData);
                }
                else
                {
                    Console.WriteLine("Saving failed, device not ready.");
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Saving failed: " + e.Message);
            }
        }

        /// <summary>
        /// With no save file yet, the constructor's defaults are kept, a new container is created
        /// and HasLoaded is set. If the device isn't ready or loading throws, the game is flagged
        /// to prompt for device selection and this call does not set HasLoaded.
        /// </summary>
        public void Load()
        {
            try
            {
                if (saveDevice.IsReady)
                {
                    if(saveDevice.FileExists(containerName, saveFileName))
                    { 
                        saveDevice.Load(containerName, saveFileName, DeserializeData);
                        Console.WriteLine("Loaded file!!");
                    }
                    else
                    {
                        container = new TopScoreListContainer(2, 100);
                        SetVibration(saveData.vibrateOn);
                        HasLoaded = true;
                    }
                    

                }
                else
                {
                    Console.WriteLine("Failed loading!");
                    RocRider.Game1.PromptDeviceSelection = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Loading failed: " + e.Message);
                RocRider.Game1.PromptDeviceSelection = true;
            }
        }

        public TopScoreListContainer Container
        {
            get
            {
                return container;
            }
        }
    }
}
