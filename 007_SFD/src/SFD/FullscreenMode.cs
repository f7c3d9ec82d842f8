/*
 * Display modes; Windowed is a second name for the Window value.
 */
namespace SFD
{
    public enum FullscreenMode
    {
        Window,
        Windowed = Window,
        FullscreenWindowBorderless,
        ExclusiveFullscreen
    }
}
