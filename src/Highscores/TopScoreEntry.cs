/*
 * One row of a top-score list: the gamertag of the console's player, the name typed in at the end
 * of the game and the score. The texts are cut to MaxTextLength characters, so that two full lists
 * of a hundred rows always fit the 40 KB that the save keeps for them.
 */
using System;

namespace Highscores
{
    public class TopScoreEntry
    {
        /// <summary>
        /// Longest gamertag or name kept. At no more than three UTF-8 bytes a character, a row
        /// takes at most 2 * (1 + 96) + 4 bytes.
        /// </summary>
        public const int MaxTextLength = 32;

        private string gamertag;
        private string name;
        private int score;

        public TopScoreEntry(string gamertag, string name, int score)
        {
            this.gamertag = cut(gamertag);
            this.name = cut(name);
            this.score = score;
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        public string Name
        {
            get { return name; }
        }

        public int Score
        {
            get { return score; }
        }

        static string cut(string text)
        {
            if (text == null)
            {
                return "";
            }
            if (text.Length <= MaxTextLength)
            {
                return text;
            }
            int length = MaxTextLength;
            // Never keep half of a surrogate pair.
            if (Char.IsHighSurrogate(text[length - 1]))
            {
                length--;
            }
            return text.Substring(0, length);
        }
    }
}
