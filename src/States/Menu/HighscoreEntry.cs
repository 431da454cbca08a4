/*
 * Pairs two text sprites, a name and a score, for one highscore row.
 */
using Entities;

namespace States.Menu
{
	struct HighscoreEntry
	{
		public TextSprite name;
		public TextSprite score;
	}
}
