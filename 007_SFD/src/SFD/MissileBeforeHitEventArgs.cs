/*
 * Holds one Cancel flag, false on construction, that a handler can set before a missile hit.
 */
namespace SFD {
    public class MissileBeforeHitEventArgs {
        public bool Cancel { get; set; }

        public MissileBeforeHitEventArgs() {
            Cancel = false;
        }
    }
}
