/*
 * Places a GarbageTools debug display at one of five preset screen spots, or at a fixed spot, and
 * forwards drawing to it. Each constructor builds the display once; the public garbage field holds
 * it afterwards.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace Helpers
{
    class DebugBase
    {
        #region Fields

        //Class Members;
        public GarbageTools garbage;
        Vector2[] presetPositions;

        #endregion

        #region Constructors

        public DebugBase()
        {
            // This constructor skips FillDebugPositions, so presetPositions stays null and the
            // display sits at (100, 100) with the label "AA".
            garbage = new GarbageTools("AA", new Vector2(100, 100));
        }

        /// <summary>
        /// Sets up a debug text and image at a preset position
        /// </summary>
        /// <param name="preset"> 
        /// Preset is an int between 0 and 4
        /// </param>
        public DebugBase(int preset)
        {
            //Fills debug positions
            FillDebugPositions();
            // An out-of-range preset falls back to 0. For example, preset 7 or -1 places the
            // display at (5, 25).
            if (preset < 0 || preset >= presetPositions.Length)
                preset = 0;

            //Creates new garbage class with that position
            garbage = new GarbageTools("AA", presetPositions[preset]);
        }

        /// <summary>
        /// Sets up a debug text and image at a preset position
        /// </summary>
        /// <param name="preset"> 
        /// Preset is an int between 0 and 4
        /// </param>
        public DebugBase(string classDisplayName, int preset)
        {
            //Fills debug positions
            FillDebugPositions();
            if (preset < 0 || preset >= presetPositions.Length)
                preset = 0;

            //Creates new garbage class with that position
            garbage = new GarbageTools(classDisplayName, presetPositions[preset]);
        }

        /// <summary>
        /// Fills in Debug Position by preset
        /// </summary>
        private void FillDebugPositions()
        {
            // The presets lie on rows y 5 and y 25. Preset 0 is at the left edge, presets 1 and 2
            // at x 320, and presets 3 and 4 at x 640.
            presetPositions = new Vector2[5];
            presetPositions[0] = new Vector2(5, 25);
            presetPositions[1] = new Vector2(320, 5);
            presetPositions[2] = new Vector2(320, 25);
            presetPositions[3] = new Vector2(640, 5);
            presetPositions[4] = new Vector2(640, 25);
        }
        #endregion
        #region Debug Methods
        /// <summary>
        /// Draws font to debug screen
        /// </summary>
        public virtual void DrawGarbage(SpriteBatch spriteBatch, SpriteFont spriteFont, Texture2D imagePixel)
        {
            garbage.Draw(spriteBatch, spriteFont, imagePixel);
        }
        #endregion
    }
}
