/*
 * Converts masses between kilograms and the units of the Box2D physics engine, one method for each
 * direction.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class IGameHelpers : MarshalByRefObject
    {
        public abstract float ConvertMassKGToBox2D(float massKG);

        public abstract float ConvertMassBox2DToKG(float massBox2D);
    }
}
