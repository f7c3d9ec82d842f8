/*
 * Empty event data passed along with an explosion hit.
 */
namespace SFD
{
    public class ExplosionHitEventArgs
    {
    }
}
