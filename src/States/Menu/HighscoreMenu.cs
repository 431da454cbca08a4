/*
 * Shows a paged high-score table, eight rows per page, read either from the online container or
 * from the locally saved levelScores, for the ladder chosen by the twoPlayerLadder flag. Three
 * widgets, laid out right to left, toggle the ladder, toggle online/offline and go back. FillList
 * picks the source and rebuilds the row sprites, and every change of page, ladder or source calls
 * it again.
 * The online toggle is hidden and skipped whenever the signed-in gamer lacks Live, online
 * privileges or a full licence. On exit, all of the menu's sprites fade out over about a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Menu;
using Entities;
using Input;
using Microsoft.Xna.Framework;
using Helpers;
using Highscores;
using Microsoft.Xna.Framework.GamerServices;
using Audio;

namespace States.Menu
{
    class HighscoreMenu : BaseMenu
    {
        /// <summary>
        /// Index into widgets: 0 toggles the ladder, 1 toggles online/offline, 2 goes back.
        /// </summary>
        int currentIndex = 0;
        /// <summary>
        /// Time the stick has spent near centre. A move needs more than 0.05 s of it, so holding
        /// the stick over moves the cursor only once.
        /// </summary>
        float timeOutTimer = 0.0f;
        Entities.Sprite background;
        Entities.TextSprite ladderText;
        Entities.TextSprite pageText;
        Entities.TextSprite previousText;
        Entities.TextSprite nextText;

        List<HighscoreEntry> visualEntries = new List<HighscoreEntry>();
        int currentPage = 0;
        /// <summary>
        /// Online ladder index, kept paired with twoPlayerLadder: 1 when twoPlayerLadder is true, 0
        /// otherwise.
        /// </summary>
        int currentLadder;
        /// <summary>
        /// Filled by the online container one page at a time. Null slots are skipped when the rows
        /// are drawn.
        /// </summary>
        TopScoreEntry[] entries = new TopScoreEntry[8];
        /// <summary>
        /// When false, the offline list shows entries whose twoPlayer flag is false, titled [1p].
        /// When true, it shows two-player entries, titled [2p].
        /// </summary>
        bool twoPlayerLadder = false;
        /// <summary>
        /// Highest page index allowed, not the page count; paging clamps currentPage to
        /// 0..lastPage.
        /// </summary>
        int lastPage = 1;
        bool online = true;
        bool onlineEnabled = false;

        public HighscoreMenu()
        {
        }

        public override void Initialize()
        {
            AddWidget("2player", new Vector2(1040, 580));
            AddWidget("offline", new Vector2(640, 580));
            AddWidget("back_small", new Vector2(240, 580));
            background = new Sprite("Textures/Menu/highscore_bg", new Vector2(640, 300), 100.1f);
            background.IsStaticScreen = true;
            ladderText = new TextSprite("Fonts/font", new Vector2(640, 122), 101.1f, "Online Highscores");
            ladderText.IsStaticScreen = true;
            ladderText.Scale = 1.5f;
            previousText = new TextSprite("Fonts/font", new Vector2(440, 498), 101.1f, "[LB] Previous");
            previousText.IsStaticScreen = true;
            pageText = new TextSprite("Fonts/font", new Vector2(640, 498), 101.1f, "1/1");
            pageText.IsStaticScreen = true;
            nextText = new TextSprite("Fonts/font", new Vector2(840, 498), 101.1f, "Next [RB]");
            nextText.IsStaticScreen = true;
           
            SignedInGamer gamer = ScoreManager.Instance.game1.XboxPlayer;

            // Online scores need a signed-in Live gamer with online-session privileges and a full
            // licence.
            if (gamer != null && gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions == true && !Guide.IsTrialMode)
            {
                onlineEnabled = true;
            }

            // Switches to the menu music only when a cue is playing and it is not already
            // menu_music, so the tune is not restarted when coming from another menu.
            if (GameServices.GetService<AudioManager>().CurrentCue != null && GameServices.GetService<AudioManager>().CurrentCue.Name != "menu_music")
            {
                GameServices.GetService<AudioManager>().PlaySong("menu_music", true);
                GameServices.GetService<AudioManager>().FadeSong(1.0f, 1.0f);
            }

            // Without online access, the list starts offline and widget 1 gets the Menu/online
            // texture and is hidden, so it is never shown or selectable.
            if (!onlineEnabled)
            {
                online = false;
                if (online == true)
                {
                    widgets[1].Sprite.Texture = "Menu/offline";
                }
                else
                {
                    widgets[1].Sprite.Texture = "Menu/online";
                }
                widgets[1].Sprite.IsVisible = false;
                currentPage = 0;
            }
            
            widgets[currentIndex].Selected = true;
            FillList();

            base.Initialize();
        }

        public override void Uninitialize()
        {
            background.Delete(); 
            ladderText.Delete();
            pageText.Delete();
            previousText.Delete();
            nextText.Delete();
            // Rows with a null name are skipped. Every row added in this class sets both name and
            // score.
            for (int i = 0; i < visualEntries.Count; i++)
            {
                if (visualEntries[i].name != null)
                {
                    visualEntries[i].name.Delete();
                    visualEntries[i].score.Delete();
                }
            }
            visualEntries.Clear();

            base.Uninitialize();
        }

        void OnlineList()
        {
            // Without a container, the online view falls back to the local list, including its
            // offline title.
            if (ScoreManager.Instance.Container == null)
            {
                OfflineList();
                return;
            }

            ladderText.Text = "Online Highscores [1p]";

            if (twoPlayerLadder == true)
            {
                ladderText.Text = "Online Highscores [2p]";
            }

            ScoreManager.Instance.Container.fillPageFromFullList(currentLadder, currentPage, entries);
            // The last page holding an entry, at least 0. With 20 entries this gives
            // ceil(2.5) - 1 = 2, so the text reads 1/3 and pages 0 to 2 cover slots 1 to 24. With
            // 5 entries it gives 0, and the text reads 1/1.
            lastPage = (int)Math.Max(0, Math.Ceiling(ScoreManager.Instance.Container.getFullListSize(currentLadder) / 8f) - 1);

            pageText.Text = (currentPage + 1).ToString() + "/" + (lastPage + 1).ToString();

            ClearVisualEntries();
            Vector2 pos = new Vector2(290, 180);
            float depth = 101f;

            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] != null)
                {
                    Color color = Color.White;
                    // The row whose gamertag matches the signed-in player is drawn in red.
                    if (ScoreManager.Instance.game1.xboxPlayer != null && entries[i].Gamertag == ScoreManager.Instance.game1.xboxPlayer.Gamertag)
                    {
                        color = Color.Red;
                    }
                    // The rank counts on from earlier pages (i + page * 8 + 1), and the score is
                    // zero-padded to eight digits, so 1234 shows as 00001234. Rows start at y =
                    // 180 and step down 40 px with rising depth.
                    visualEntries.Add(new HighscoreEntry() { name = new TextSprite("Fonts/font", pos, depth, (i + currentPage * 8 + 1).ToString() + ". " + entries[i].Name) { IsStaticScreen = true, Scale = 1.5f, AlignLeft = true, Color = color }, score = new TextSprite("Fonts/font", pos + new Vector2(582, 0), depth, entries[i].Score.ToString("D08")) { IsStaticScreen = true, Scale = 1.5f } });
                    depth++;
                    pos.Y += 40;
                }
            }

        }

        /// <summary>
        /// Deletes the current row sprites so that a refill does not draw over the old page.
        /// </summary>
        void ClearVisualEntries()
        {
            for (int i = 0; i < visualEntries.Count; i++)
            {
                if (visualEntries[i].name != null)
                {
                    visualEntries[i].name.Delete();
                    visualEntries[i].score.Delete();
                }
            }
            visualEntries.Clear();
        }


        void OfflineList()
        {
            ladderText.Text = "Offline Highscores [1p]";

            if (twoPlayerLadder == true)
            {
                ladderText.Text = "Offline Highscores [2p]";
            }

            ClearVisualEntries();

            List<PlayData> scores = new List<PlayData>();

            // Keeps only the entries whose twoPlayer flag matches the ladder shown, then sorts
            // them by score, highest first.
            foreach (KeyValuePair<int, PlayData> kv in ScoreManager.Instance.SaveGameData.levelScores)
            {
                if (!twoPlayerLadder && kv.Value.twoPlayer == false) scores.Add(kv.Value);
                else if (twoPlayerLadder && kv.Value.twoPlayer == true) scores.Add(kv.Value);
            }

            scores.Sort((r1, r2) => {
                return r2.score.CompareTo(r1.score);
            });

            // Same page arithmetic as the online list: 17 local scores give ceil(2.125) - 1 = 2, so
            // the text reads 1/3.
            lastPage = (int)Math.Max(0, Math.Ceiling(scores.Count / 8f) - 1);

            pageText.Text = (currentPage + 1).ToString() + "/" + (lastPage + 1).ToString();

            Vector2 pos = new Vector2(290, 180);
            float depth = 101f;

            // Starts at the first index of the current page and returns after eight rows. Ranks
            // use the index across the whole sorted list.
            for (int i = currentPage*8; i < scores.Count; i++)
            {
                if (i > currentPage*8 + 7)
                    return;
                visualEntries.Add(new HighscoreEntry() { name = new TextSprite("Fonts/font", pos, depth, (i + 1).ToString() + ". " + scores[i].name) { IsStaticScreen = true, Scale = 1.5f, AlignLeft = true }, score = new TextSprite("Fonts/font", pos + new Vector2(582, 0), depth, scores[i].score.ToString("D08")) { IsStaticScreen = true, Scale = 1.5f } });
                depth++;
                pos.Y += 40;
            }
        }

        public void FillList()
        {
            if (online)
            {
                OnlineList();
                return;
            }
            OfflineList();

        }

        public override void Update(float timeInSeconds)
        {
            if (!isExit)
            {
                Vector2 input = gameInput.GetGamePadStick(GameButton.LeftStick, gameInput.GetMainControllerIndex());

                // Time only builds up while the stick, or the d-pad fallback in GetGamePadStick,
                // is near centre.
                if (input.LengthSquared() < 0.01f)
                {
                    timeOutTimer += timeInSeconds;
                }

                // Pushing left raises the index because the widgets sit right to left on screen
                // (2player at x 1040, back at 240).
                if (timeOutTimer > 0.05f && input.X <= -0.5f)
                {
                    widgets[currentIndex].Selected = false;
                    timeOutTimer = 0f;
                    currentIndex++;
                    BackgroundMenu.StartParticles();
                    gameInput.VibrateAmount = vibrateAmount;
                    // Jumps over the hidden online toggle. Moving from 0 goes straight to 2, and
                    // from 2 the index wraps to 0.
                    if (!onlineEnabled && currentIndex == 1)
                    {
                        currentIndex++;
                    }
                    if (currentIndex >= widgets.Count)
                    {
                        currentIndex = 0;
                    }
                }
                else if (timeOutTimer > 0.05f && input.X >= 0.5f)
                {
                    widgets[currentIndex].Selected = false;
                    timeOutTimer = 0f;
                    currentIndex--;
                    BackgroundMenu.StartParticles();
                    gameInput.VibrateAmount = vibrateAmount;
                    // Going right from 2 skips the hidden toggle and lands on 0, and from 0 the
                    // index wraps to 2.
                    if (!onlineEnabled && currentIndex == 1)
                    {
                        currentIndex--;
                    }
                    if (currentIndex < 0)
                    {
                        currentIndex = widgets.Count - 1;
                    }
                }

                widgets[currentIndex].Selected = true;
            }
            else
            {
                // Alpha drops by the frame time, so sprites at full alpha fade out in about one
                // second.
                background.Alpha -= timeInSeconds;
                ladderText.Alpha -= timeInSeconds;
                pageText.Alpha -= timeInSeconds;
                previousText.Alpha -= timeInSeconds;
                nextText.Alpha -= timeInSeconds;

                for (int i = 0; i < visualEntries.Count; i++)
                {
                    if (visualEntries[i].name != null)
                    {
                        visualEntries[i].name.Alpha -= timeInSeconds;
                        visualEntries[i].score.Alpha -= timeInSeconds;
                    }
                }
            }

           
            // Shoulder paging runs even while the menu is exiting. The page is clamped to
            // 0..lastPage and the list is rebuilt on every press, even when the page did not
            // change.
            if (gameInput.isButtonPressed(GameButton.RightShoulder, gameInput.GetMainControllerIndex()))
            {
                currentPage++;
                if (currentPage <= 0)
                {
                    currentPage = 0;
                }
                if (currentPage > lastPage)
                {
                    currentPage = lastPage;
                }
                FillList();
                GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonSwitch", true);
                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
            }
            else if (gameInput.isButtonPressed(GameButton.LeftShoulder, gameInput.GetMainControllerIndex()))
            {
                currentPage--;
                if (currentPage <= 0)
                {
                    currentPage = 0;
                }
                if (currentPage > lastPage)
                {
                    currentPage = lastPage;
                }
                FillList();
                GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonSwitch", true);
                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
            }

            if (gameInput.isButtonPressed(GameButton.A, gameInput.GetMainControllerIndex()))
            {
                GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonConfirm", true);
                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
                switch (currentIndex)
                {
                    case 0:
                        // Switching ladders always returns to the first page.
                        twoPlayerLadder = !twoPlayerLadder;
                        if (twoPlayerLadder == true)
                        {
                            widgets[0].Sprite.Texture = "Menu/1player";
                            currentLadder = 1;
                        }
                        else
                        {
                            widgets[0].Sprite.Texture = "Menu/2player";
                            currentLadder = 0;
                        }
                        currentPage = 0;
                        FillList();
                        break;
                    case 1:
                        // Has no effect when online access is off, even though the stick cannot
                        // land here in that case.
                        if (onlineEnabled == false) break;
                        online = !online;
                        if (online == true)
                        {
                            widgets[1].Sprite.Texture = "Menu/offline";
                        }
                        else
                        {
                            widgets[1].Sprite.Texture = "Menu/online";
                        }
                        currentPage = 0;
                        FillList();
                        break;
                    case 2:
                        gotoState = "MainMenu";
                        Exit();
                        break;
                }
            }
            else if (gameInput.isButtonPressed(GameButton.B, gameInput.GetMainControllerIndex()))
            {
                GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonCancel", true);
                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
                gotoState = "MainMenu";
                Exit();
            }

            base.Update(timeInSeconds);

            // Runs after base.Update, so whatever the base update did, the online toggle stays
            // hidden without online access.
            if (!onlineEnabled)
            {
                widgets[1].Sprite.IsVisible = false;
            }

        }
    }
}
