/*
 * Key event states; PRESSED is an alias of Pressed, value 0.
 */
namespace SFD
{
    public enum VIRTUAL_KEY_EVENT
    {
        Pressed,
        Released,
        Holding,
        PRESSED = Pressed
    }
}
