/*
 * Shows the results over the finished game, which keeps scrolling slowly behind it: the total
 * score, each present player's score, highest combo and power-ups, and the rank among the saved
 * scores of this ladder. A asks for a name on the keyboard and, once one is given, adds the entry,
 * has Game1 save the scores and returns to the menus; B returns to the menus without an entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Entities;
using Helpers;
using Highscores;
using Input;
using States.Game;

namespace States.Menu
{
    class EndGameMenu : global::Menu.BaseMenu
    {
        private Sprite background;
        private List<TextSprite> texts = new List<TextSprite>();
        private bool waitingForName;

        public override void Initialize()
        {
            ScoreManager scores = ScoreManager.Instance;

            background = new Sprite("Textures/Menu/highscore_bg", new Vector2(640, 300), 100.1f);
            background.IsStaticScreen = true;

            AddText("Fonts/bigFont", new Vector2(640, 130), "Game over");
            // D08 pads to eight digits, so a score of 1234 shows as 00001234.
            AddText("Fonts/bigFont", new Vector2(640, 200), "Score " + scores.GetScore().ToString("D08"));
            AddText("Fonts/font", new Vector2(640, 270), PlayerLine(1, scores.GetPlayer1Score(), false));
            // The second player's line appears only in two-player games, 40 pixels below the
            // first.
            if (GameState.TwoPlayer)
                AddText("Fonts/font", new Vector2(640, 310), PlayerLine(2, scores.GetPlayer2Score(), true));
            AddText("Fonts/font", new Vector2(640, 380), "Rank " + scores.GetRank() + " of " + scores.GetTotalScoresSubmitted());
            AddText("Fonts/font", new Vector2(640, 480), "[A] Enter your name    [B] Menu");

            waitingForName = false;
            handleExit = false;
            // Update reads buttons only while gameInput.hasInput(this) holds; Uninitialize hands
            // input back with null.
            gameInput.setInputObject(this);

            base.Initialize();
        }

        public override void Uninitialize()
        {
            background.Delete();
            background = null;
            for (int i = 0; i < texts.Count; i++)
                texts[i].Delete();
            texts.Clear();

            gameInput.setInputObject(null);

            base.Uninitialize();
        }

        public override void Update(float timeInSeconds)
        {
            // waitingForName stops A and B being handled while the keyboard is up and after
            // ReturnToMenus, so neither can fire twice.
            if (!waitingForName && gameInput.hasInput(this))
            {
                if (gameInput.isButtonPressed(GameButton.A, gameInput.GetMainControllerIndex()))
                {
                    GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonConfirm", true);
                    waitingForName = true;
                    string defaultName = "Player";
                    // The keyboard starts with the gamertag of game1.XboxPlayer when there is one,
                    // else with Player.
                    if (ScoreManager.Instance.game1.XboxPlayer != null)
                        defaultName = ScoreManager.Instance.game1.XboxPlayer.Gamertag;
                    // KeyboardResult gets the typed name later, through this callback, not here.
                    gameInput.RequestKeyboard(KeyboardResult, "Highscore", "Enter your name", defaultName);
                }
                else if (gameInput.isButtonPressed(GameButton.B, gameInput.GetMainControllerIndex()))
                {
                    GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonCancel", true);
                    ReturnToMenus();
                }
            }

            base.Update(timeInSeconds);
        }

        private void KeyboardResult(string name)
        {
            waitingForName = false;
            // A null name adds nothing and stays on this menu, with waitingForName cleared so A or
            // B can be pressed again.
            if (name == null)
                return;

            // The entry is added before the save flag is raised, so the saved scores include it.
            ScoreManager.Instance.AddEntry(name);
            RocRider.Game1.SaveHighScores = true;
            ReturnToMenus();
        }

        private void ReturnToMenus()
        {
            // Set here too, so after B no more buttons are handled by this menu.
            waitingForName = true;
            // Clears every state, then pushes the background menu first and the main menu last, so
            // the main menu sits on top.
            GameServices.GetService<StateManager>().popAllStates();
            GameServices.GetService<StateManager>().pushState("BackgroundMenu");
            GameServices.GetService<StateManager>().pushState("MainMenu");
            GameServices.GetService<Audio.AudioManager>().PlaySong("menu_music");
            GameServices.GetService<Audio.AudioManager>().FadeSong(1.0f, 0.5f);
        }

        private string PlayerLine(int number, int score, bool player2)
        {
            ScoreManager scores = ScoreManager.Instance;
            // player2 picks which player's combo and power-up counts are read; D03 shows a combo
            // of 7 as 007.
            return "P" + number + " " + score.ToString("D08") + "   Max combo " + scores.GetMaxCombo(player2).ToString("D03") +
                "   Power-ups " + scores.GetNumUps(player2);
        }

        private void AddText(string font, Vector2 position, string text)
        {
            TextSprite sprite = new TextSprite(font, position, 101.1f, text);
            sprite.IsStaticScreen = true;
            // Kept in texts so Uninitialize can delete every line it added.
            texts.Add(sprite);
        }
    }
}
