using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;

namespace SFD.Objects
{
    //Used for editor objects that doesnt exists in current game version but do exist in newer versions
    public class ObjectError : ObjectTransparent
    {
        /// <summary>
        /// 0.5f is passed to ObjectTransparent as for the other editor helpers.
        /// </summary>
        public ObjectError(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
        }

        public override void Initialize()
        {
            this.EditorOnly = true; //Will show more details in editor mode

            // Outside edit mode it is hidden, ignores impact, explosion and fire hits, and cannot
            // be destroyed, so it has no effect on play.
            if (!this.GameWorld.EditMode)
            {
                this.DoDraw = false;                //Hide it
                this.DoImpactHit = false;           //Dont propagate events
                this.DoExplosionHit = false;        //Dont propagate events
                this.DoFireHit = false;             //Dont propagate events
                this.DoDestroyObject = false;       //Don't destroy object
            }
        }

        public override void SetProperties()
        {
            // The body type cannot be edited for this object.
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);
        }
    }
}
