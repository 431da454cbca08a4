/*
 * One saved score record: entered name, score, and whether the game was two-player.
 */
using Highscores;

namespace Highscores
{ 
    public class PlayData
    {
        public string name;
        public int score;
        public bool twoPlayer;
        public PlayData()
        {
        }
    }
}
