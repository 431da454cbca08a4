/*
 * Declares an empty class with only a parameterless constructor; it holds no state and does
 * nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace States.Menu
{
    class ScoreManagerGamerPrivileges
    {
        public ScoreManagerGamerPrivileges()
        {

        }
    }

}
