/*
 * This transparent object is drawn at alpha 0.4 unless another alpha is given, and it is visible
 * only while the world is in edit mode.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;

namespace SFD.Objects
{
    public class ObjectTransparentEditor : ObjectTransparent
    {
        public ObjectTransparentEditor(ObjectDataStartParams startParams) : base (startParams, 0.4f)
        {
        }

        public ObjectTransparentEditor(ObjectDataStartParams startParams, float alpha) : base(startParams, alpha)
        {
        }

        public override void Initialize()
        {
            DoDraw = GameWorld.EditMode;
        }
    }
}
