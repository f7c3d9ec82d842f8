/*
 * Holds one collision shape of a tile: its polygon vertices, filter, material and projectile
 * settings, plus an optional circle. The X-mirrored vertex array is built once in the constructor,
 * so GetIndices and GetCircleShape only pick or negate values for a facing direction of 1 or any
 * other value. MissileDamageInfo groups damage figures per missile status, with fixed fallbacks
 * for unlisted statuses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using SFD.Materials;

namespace SFD.Tiles
{
    public class TileFixture
    {
        public string ID { get; private set; }
        public Vector2[] Indices { get; private set; }
        /// <summary>
        /// The same vertices as Indices with X negated and in reverse order, built once in the
        /// constructor.
        /// </summary>
        public Vector2[] FlippedIndices { get; private set; }
        public TileFixtureFilter Filter { get; private set; }
        public Material Material { get; private set; }
        public bool ProjectileHit { get; private set; }
        public float ObjectStrength { get; private set; }
        public bool AbsorbProjectile { get; private set; }
        /// <summary>
        /// When null, GetCircleShape returns a CircleShape whose center and radius are left at
        /// their defaults.
        /// </summary>
        public CirclePoint CirclePoint { get; private set; }

        /// <summary>
        /// A direction of 1 keeps the circle center, and any other value mirrors it. For example,
        /// point (0.5, 2) with direction -1 gives center (-0.5, 2).
        /// </summary>
        public CircleShape GetCircleShape(short faceDirection)
        {
            var circleShape = new CircleShape();
            if (CirclePoint != null)
            {
                if (faceDirection == 1)
                {
                    circleShape._p = new Vector2(CirclePoint.x, CirclePoint.y);
                }
                else
                {
                    circleShape._p = new Vector2(-CirclePoint.x, CirclePoint.y);
                }
                circleShape._radius = CirclePoint.r;
            }
            return circleShape;
        }

        public enum IndicesIndexMode
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Returns the original positions of the four vertices, sorted by ascending X or Y. For
        /// example, X values 3, -1, 0, 2 in horizontal mode give [1, 2, 3, 0], so result[0] is the
        /// leftmost vertex and result[3] the rightmost.
        /// </summary>
        public int[] GetExtremeIndicesIndex(Vector2[] vertices, IndicesIndexMode indicesIndexMode)
        {
            // Any count other than exactly four throws.
            if (vertices.Length != 4)
                throw new NotSupportedException("TileFixture.GetExtremeIndicesIndex() can only hanlde vertices count = 4");

            List<Tuple<int, Vector2>> indexedVertices;
            indexedVertices = new List<Tuple<int, Vector2>>(4);
            for (int i = 0; i < vertices.Length; i++)
            {
                indexedVertices.Add(new Tuple<int, Vector2>(i, vertices[i]));
            }

            if (indicesIndexMode == IndicesIndexMode.Horizontal)
            {
                // List.Sort is not stable, so vertices with equal coordinates may come out in
                // either order.
                indexedVertices.Sort((Tuple<int, Vector2> left, Tuple<int, Vector2> right) =>
                {
                    return left.Item2.X.CompareTo(right.Item2.X);
                });
            }
            else
            {
                indexedVertices.Sort((Tuple<int, Vector2> left, Tuple<int, Vector2> right) =>
                   {
                       return left.Item2.Y.CompareTo(right.Item2.Y);
                   });
            }

            int[] result = new int[4];
            for (int i = 0; i < vertices.Length; i++)
            {
                result[i] = indexedVertices[i].Item1;
            }
            indexedVertices.Clear();
            indexedVertices = null;
            return result;
        }

        /// <summary>
        /// Only 1 selects the original vertices; 0, -1 or any other value selects the mirrored
        /// array.
        /// </summary>
        public Vector2[] GetIndices(short faceDirection)
        {
            if (faceDirection == 1)
            {
                return Indices;
            }
            else
            {
                return FlippedIndices;
            }
        }

        /// <summary>
        /// Copies the material and projectile settings out of tfs, so later changes to tfs do not
        /// reach this fixture.
        /// </summary>
        public TileFixture(string id, Vector2[] indices, TileFixtureFilter f, TileFixtureStructure tfs, CirclePoint cp)
        {
            ID = id;
            Indices = indices;
            Filter = f;
            Material = tfs.material;
            AbsorbProjectile = tfs.absorbProjectile;
            ProjectileHit = tfs.projectileHit;
            ObjectStrength = tfs.objectStrength;
            CirclePoint = cp;
            //This code is to generate a flipped x indices ordered array instead of at runtime generating it
            for (int i = indices.Length - 1; i >= 0; i--)
            {
                FlippedIndices = new Vector2[indices.Length];
                for (int j = indices.Length - 1; j >= 0; j--)
                {
                    FlippedIndices[indices.Length - 1 - j] = new Vector2(-indices[j].X, indices[j].Y);
                }
            }
        }
    }

    public class TileFixtureFilter
    {
        public Filter box2DFilter;
        public float mass;
    }

    /// <summary>
    /// Holds a factor, base and maximum for each of the thrown, dropped and debris missile states,
    /// read through the getters below.
    /// </summary>
    public struct MissileDamageInfo
    {
        public float DamageFactorThrown { get; set; }
        public float DamageFactorDropped { get; set; }
        public float DamageFactorDebris { get; set; }
        public float DamageBaseThrown { get; set; }
        public float DamageBaseDropped { get; set; }
        public float DamageBaseDebris { get; set; }
        public float DamageMaxThrown { get; set; }
        public float DamageMaxDropped { get; set; }
        public float DamageMaxDebris { get; set; }

        public float GetDamageFactor(ObjectMissileStatus status)
        {
            switch (status)
            {
                case ObjectMissileStatus.Thrown: return DamageFactorThrown;
                case ObjectMissileStatus.Dropped: return DamageFactorDropped;
                case ObjectMissileStatus.Debris: return DamageFactorDebris;
            }
            // Any status other than the three listed gives a factor of 0.
            return 0f;
        }

        public float GetDamageBase(ObjectMissileStatus status)
        {
            switch (status)
            {
                case ObjectMissileStatus.Thrown: return DamageBaseThrown;
                case ObjectMissileStatus.Dropped: return DamageBaseDropped;
                case ObjectMissileStatus.Debris: return DamageBaseDebris;
            }
            // Any status other than the three listed gives a base of 0.
            return 0f;
        }

        public float GetDamageMax(ObjectMissileStatus status)
        {
            switch (status)
            {
                case ObjectMissileStatus.Thrown: return DamageMaxThrown;
                case ObjectMissileStatus.Dropped: return DamageMaxDropped;
                case ObjectMissileStatus.Debris: return DamageMaxDebris;
            }
            // Any status other than the three listed gives a maximum of 1, not 0.
            return 1f;
        }

        public string NormalHitEffectID { get; set; }
        public string NormalHitSoundID { get; set; }
        public string ThrownHitEffectID { get; set; }
        public string ThrownHitSoundID { get; set; }
    }
}
