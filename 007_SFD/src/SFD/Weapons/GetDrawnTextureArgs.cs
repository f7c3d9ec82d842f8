/*
 * Carries the inputs used to choose a weapon's drawn texture, passed by reference from
 * MWeapon.GetDrawnTexture on to the weapon's visuals.
 */
namespace SFD
{
    public struct GetDrawnTextureArgs
    {
        public string SubAnimation;
        public int SubFrame;
        public string Postfix;
        public bool RenderMainInOffhand;
        public bool InThrowingMode;

        public GetDrawnTextureArgs(string subAnimation, int subFrame, string postfix, bool renderMainInOffhand, bool inThrowingMode)
        {
            this.SubAnimation = subAnimation;
            this.SubFrame = subFrame;
            this.Postfix = postfix;
            this.RenderMainInOffhand = renderMainInOffhand;
            this.InThrowingMode = inThrowingMode;
        }
    }
}
