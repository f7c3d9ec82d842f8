/*
 * Gives game scripts the mass conversions between kilograms and Box2D units through IGameHelpers
 * by forwarding each call to Converter.
 */
using System;
using SFDGameScriptInterface;

namespace SFD
{
    public class GameWorldHelpersScriptBridge : IGameHelpers
    {
        public override float ConvertMassKGToBox2D(float massKG)
        {
            return Converter.ConvertMassKGToBox2D(massKG);
        }

        public override float ConvertMassBox2DToKG(float massBox2D)
        {
            return Converter.ConvertMassBox2DToKG(massBox2D);
        }
    }
}
