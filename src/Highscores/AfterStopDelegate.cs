/*
 * Declares a parameterless void delegate type for callbacks in Highscores.
 */
namespace Highscores
{
    public delegate void AfterStopDelegate();
}
