/*
 * Settings, local score history and a fixed 40 KB buffer holding the packed highscore container;
 * ScoreManager serializes all these public fields as XML.
 */
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;

namespace Highscores
{
    public class SaveGameData
    {
        public float screenScale = 1.0f;
        public bool musicOn = true;
        public bool soundOn = true;
        public bool vibrateOn = true;
        public bool firstStartup = true;
        public Helpers.SerializableDictionary<int, PlayData> levelScores = new Helpers.SerializableDictionary<int, PlayData>();
        public byte[] highscoreFile = new byte[1024 * 40];
        public SaveGameData()
        {


        }
    }
}
