/*
 * A credits screen that builds a column of left-aligned black text lines, scrolls them up one unit
 * per Update and wraps lines leaving the top back below the bottom. Initialize hides the
 * background menu's ships and title, and Uninitialize deletes the lines and shows them again.
 * Pressing A or B on the main controller replaces this state with MainMenu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Entities;
using Helpers;

namespace States.Menu
{
    class CreditsMenu : global::Menu.BaseMenu
    {
        /// <summary>
        /// Created in Initialize and deleted and cleared in Uninitialize, so each entry into the
        /// menu builds a fresh list.
        /// </summary>
        List<TextSprite> credits = new List<TextSprite>();
            
        public CreditsMenu()
            : base()
        {
        }

        public override void Initialize()
        {
            // Passed as the draw depth of every credit line.
            currentDepth = 101.0f;

            float scale = 1.2f;
            Color color = Color.Black;

            int xPos = 300;
            // Each Add pre-increments yPos, so the first line sits at 760 and each next one 40
            // lower; the 24 lines span 760 to 1680.
            int yPos = 720;
            int yOffset = 40;

            string fontStr = "Fonts/smallFont";

            // Object initializers run after the constructor, so AlignLeft zeroes the horizontal
            // origin the constructor just computed, leaving each line vertically centred on its y.
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "Made by: Jan Voskamp ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "        (@pixeldev on twitter)") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            // Lines holding only spaces act as vertical gaps; their length is above zero, so they
            // still go through DrawString.
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "Special Thanks to:") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "    Mira Holt") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "    Tobias Brenner") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "    ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "Thanks to:") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "     My family") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "     The indie scene") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "     #xna irc channel") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "     You!") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, " ") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });
            credits.Add(new TextSprite(fontStr, new Vector2(xPos, yPos += yOffset), currentDepth, "Try the konami code in the game pause menu :) (UUDDLRLRBA)") { IsStaticScreen = true, Scale = scale, AlignLeft = true, Color = color });

            BackgroundMenu.ShowShips = false;
            BackgroundMenu.ShowTitle = false;

            // handleExit is set false before base.Initialize, and A and B are handled by this
            // class in Update.
            handleExit = false;

            base.Initialize();
        }

        public override void Uninitialize()
        {
            // Each line is deleted before the list is cleared, so every sprite's own Delete runs.
            for (int i = 0; i < credits.Count; i++)
                credits[i].Delete();
            credits.Clear();

            BackgroundMenu.ShowShips = true;
            BackgroundMenu.ShowTitle = true;

            base.Uninitialize();
        }

        public override void Update(float timeInSeconds)
        {
            for (int i = 0; i < credits.Count; i++)
            {
                // Scrolls one unit per call regardless of timeInSeconds, so speed follows the
                // update rate, e.g. 60 units per second at 60 updates.
                credits[i].Position -= new Vector2(0,1);
                if (credits[i].Position.Y < -20.0f)
                {
                    credits[i].Position += new Vector2(0, 1400);
                }
            }

            Boolean exit = false;

            // A and B only set a flag, so pressing both in one frame still exits once.
            if (gameInput.isButtonPressed(Input.GameButton.B, gameInput.GetMainControllerIndex()))
            {
                exit = true;
            }

            if (gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex()))
            {
                exit = true;
            }

            if (exit)
            {
                // Pops the credits and then pushes MainMenu, replacing this state rather than
                // stacking on it.
                GameServices.GetService<StateManager>().popState();
                GameServices.GetService<StateManager>().pushState("MainMenu");
            }
        }
    }
}
