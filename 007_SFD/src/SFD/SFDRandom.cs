/*
 * Extends System.Random with game helpers: signs, booleans, float ranges and fixed-length vectors
 * all derive from a NextDouble draw, RandomizeList hands the list and this generator to ListUtil,
 * and the two Next overrides only forward to the base.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SFD
{
    public class SFDRandom : Random
    {
        public SFDRandom() : base()
        {
        }

        public List<T> RandomizeList<T>(List<T> list)
        {
            return ListUtil.RandomizeList<T>(list, this);
        }

        public int NextSign()
        {
            return (this.NextBool()) ? 1 : -1;
        }

        public Vector2 NextVector2(float length)
        {
            // The angle is uniform over the full circle, so the result has the given length in a
            // random direction.
            double percentageRotation = this.NextDouble() * Math.PI * 2.0;
            return (new Vector2((float)Math.Cos(percentageRotation), (float)Math.Sin(percentageRotation))) * length;
        }

        public float NextFloat(float maxValue)
        {
            return NextFloat() * maxValue;
        }

        public float NextFloat()
        {
            return (float)NextDouble();
        }
        
        public bool NextBool()
        {
            return NextFloat() > 0.5f;
        }

        public bool NextBool(float treshold) //Treshold => 0.5 == 50/50
        {
            // True when the draw is at most the threshold, e.g. 0.25 gives true about a quarter of
            // the time.
            return this.NextFloat() <= treshold;
        }

        public float NextFloat(float minValue, float maxValue)
        {
            // Linear mapping, e.g. (-0.002, 0.002) with a draw of 0.75 gives -0.002 + 0.004 × 0.75
            // = 0.001.
            return minValue + (maxValue - minValue) * NextFloat();
        }

        public override int Next(int minValue, int maxValue)
        {
            return base.Next(minValue, maxValue);
        }

        public override int Next(int maxValue)
        {
            return base.Next(maxValue);
        }
    }
}
