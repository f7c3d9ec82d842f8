/*
 * How much interface to show: everything, all but chat, or nothing.
 */
namespace SFD
{
    public enum ShowGUIMode
    {
        All,
        HideChat,
        HideAll
    }
}
