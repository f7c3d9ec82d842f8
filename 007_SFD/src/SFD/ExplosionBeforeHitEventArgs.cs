/*
 * Event data that lets a handler cancel an explosion hit by setting Cancel.
 */
namespace SFD
{
    public class ExplosionBeforeHitEventArgs
    {
        public bool Cancel { get; set; }

        public ExplosionBeforeHitEventArgs()
        {
            Cancel = false;
        }
    }
}
