/*
 * Enumerates menu widget display states: default, entering, exiting and invisible.
 */
namespace Menu
{
    public enum WidgetState
    {
        Default,
        Enter,
        Exit,
        Invisible,
    }
}
