/*
 * Holds the data of one player contact with a fixture: the vectors N, LN and RN with their
 * validity flags and world points, plus a contact time and a relative position. Copy overwrites
 * every field of an existing instance from another one.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace SFD
{
    public class PlayerContact
    {
        public Vector2 N;
        public Vector2 LN;
        public Vector2 RN;

        public Fixture Fixture;
        public Vector2 WorldPoint;

        public bool IsCircle;

        public bool NIsValid;
        public bool RNIsValid;
        public bool LNIsValid;

        public Vector2 LNWorldPoint;
        public Vector2 RNWorldPoint;

        public float ContactTime;

        public Vector2 ContactRelativePosition;

        /// <summary>
        /// NIsValid, RNIsValid and LNIsValid are not set here and start false.
        /// </summary>
        public PlayerContact()
        {
            this.N = Vector2.Zero;
            this.LN = Vector2.Zero;
            this.RN = Vector2.Zero;

            this.WorldPoint = Vector2.Zero;
            this.Fixture = null;
            this.IsCircle = false;

            this.LNWorldPoint = Vector2.Zero;
            this.RNWorldPoint = Vector2.Zero;
            this.ContactTime = 0f;
            this.ContactRelativePosition = Vector2.Zero;
        }

        /// <summary>
        /// The argument is passed by ref but only read, so the caller's reference is unchanged; a
        /// null argument throws on the first field access.
        /// </summary>
        public void Copy(ref PlayerContact playerContactToCopy)
        {
            // Vector2 is a struct, so copying by component here and assigning whole values below
            // both give independent values.
            this.N.X = playerContactToCopy.N.X;
            this.N.Y = playerContactToCopy.N.Y;
            this.LN.X = playerContactToCopy.LN.X;
            this.LN.Y = playerContactToCopy.LN.Y;
            this.RN.X = playerContactToCopy.RN.X;
            this.RN.Y = playerContactToCopy.RN.Y;

            // Only the reference is copied, so both contacts point to the same Fixture object.
            this.Fixture = playerContactToCopy.Fixture;
            this.WorldPoint.X = playerContactToCopy.WorldPoint.X;
            this.WorldPoint.Y = playerContactToCopy.WorldPoint.Y;
            this.IsCircle = playerContactToCopy.IsCircle;
            this.NIsValid = playerContactToCopy.NIsValid;
            this.RNIsValid = playerContactToCopy.RNIsValid;
            this.LNIsValid = playerContactToCopy.LNIsValid;
            this.LNWorldPoint = playerContactToCopy.LNWorldPoint;
            this.RNWorldPoint = playerContactToCopy.RNWorldPoint;
            this.ContactTime = playerContactToCopy.ContactTime;
            this.ContactRelativePosition = playerContactToCopy.ContactRelativePosition;
        }
    }
}
