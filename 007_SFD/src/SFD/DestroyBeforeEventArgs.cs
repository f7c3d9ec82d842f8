/*
 * Event data that lets a handler cancel a pending destroy by setting Cancel.
 */
namespace SFD
{
    public class DestroyBeforeEventArgs
    {
        public bool Cancel { get; set; }

        public DestroyBeforeEventArgs()
        {
            this.Cancel = false;
        }
    }
}
