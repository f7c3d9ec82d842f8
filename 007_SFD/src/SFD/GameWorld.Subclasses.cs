/*
 * Declares nested types shared by the partial GameWorld class. These are a snapshot helper that
 * compares a physics body with a received position update, enums for game-over reasons and text,
 * game and map types, debug drawing flags, and editor selection, layer and history actions. It
 * also holds a ray cast result struct and three delegate signatures.
 */
using System;
using Microsoft.Xna.Framework;
using Box2D.XNA;


namespace SFD
{
    /// <summary>
    /// Contains all functionality for the game world
    /// </summary>
    public partial class GameWorld
    {
        #region BodyData

        private partial struct BodyDataTransformInfo
        {
            /// <summary>
            /// Fills the snapshot from the body's current state and the received update. Every diff
            /// is the received value minus the local value, so original plus diff gives the
            /// received value.
            /// </summary>
            public void SetData(Body body, NetMessage.ObjectPositionUpdate.Data posData, Vector2 realPosition)
            {
                // The original values keep the body's state at the moment of the call, separate
                // from the diffs computed next.
                OriginalPosition = body.GetPosition();
                OriginalVelocity = body.GetLinearVelocity();
                OriginalAngle = body.GetAngle();

                VelocityDiff = posData.Velocity - body.GetLinearVelocity();//Serverside velocity diff
                // Position compares against realPosition rather than a position from posData. For
                // example, a body at (1,2) with realPosition (4,6) gives PositionDiff (3,4) and
                // PositionDiffLength 5.
                PositionDiff = realPosition - body.GetPosition();//Serverside position diff

                // Lengths are computed once here so later checks can read them without
                // recomputing.
                VelocityDiffLength = VelocityDiff.Length();
                // Angular velocity and angle are scalars, so their diffs are signed floats with no
                // separate length. A received angle of 0.5 against a body angle of 0.2 gives
                // AngleDiff 0.3.
                AngularVelocityDiff = posData.AngularVelocity - body.GetAngularVelocity();

                PositionDiffLength = PositionDiff.Length();
                AngleDiff = posData.Angle - body.GetAngle();
            }
        }

        #endregion BodyData

        #region Subclasses

        public enum GameOverReason
        {
            /// <summary>
            /// Default game over reason.
            /// </summary>
            Default = 0,
            /// <summary>
            /// The time ran out.
            /// </summary>
            TimesUp = 1,
            /// <summary>
            /// Custom defined reason not covered by the other reasons.
            /// </summary>
            Custom = 2
        }

        /// <summary>
        /// Used when converting game over text to string
        /// </summary>
        internal enum GameOverTextType
        {
            Nobody = 0,
            PlayerWins = 1,
            TeamWins = 2,
            TimesUp = 3,
            Custom = 4
        }

        /// <summary>
        /// Which world handling type to use when running a map
        /// </summary>
        public enum GameTypeEnum
        {
            /// <summary>
            /// De-initialized state...
            /// </summary>
            Unknown = 0,
            SinglePlayer = 1,
            MultiPlayer = 2
        }

        /// <summary>
        /// MapType has no member for 0, so default(MapType) matches neither Versus nor Custom.
        /// </summary>
        public enum MapType
        {
            Versus = 1,
            Custom = 2,
        }

        /// <summary>
        /// Draw debug flags
        /// </summary>
        [Flags]
        internal enum DrawDebugFlags
        {
            /// <summary>
            /// Values are distinct powers of two so flags can be combined with bitwise or;
            /// DrawActive | DrawDebugMouseLine is 17.
            /// </summary>
            None = 0,
            DrawActive = 1,
            DrawBackground = 2,
            DrawDebugMouseShape = 4,
            DrawDebugMouseData = 8,
            DrawDebugMouseLine = 16
        }

        private enum EditChangeSelectionInWindowType
        {
            Add = 0,
            Remove = 1
        }

        internal enum EditCheckLayersEnabledForEditMode
        {
            Edit = 0,
            GroupSelection = 1
        }

        internal enum EditCopyLayerSource
        {
            User = 0,
            History = 1
        }

        internal enum EditRemoveLayerSource
        {
            User = 0,
            History = 1
        }

        /// <summary>
        /// Options used when selecting object
        /// </summary>
        [Flags]
        internal enum EditSelectedObjectsOptions
        {
            None = 0,
            GroupCheck = 1
        }

        internal enum EditHistoryObjectAction 
        {
            Movement = 0,
            Deletion = 1,
            Creation = 2,
            ChangeZOrder = 3,
            PropertyValueChange = 4,
            ColorValueChange = 5,
            Rotation = 6,
            Flip = 7,
            GroupChange = 8
        }

        internal enum EditHistoryLayerAction
        {
            Rename = 0,
            Remove = 1,
            Copy = 2,
            Add = 3,
            MoveUp = 4,
            MoveDown = 5
        }
        #endregion Subclasses

        #region RayCastSubclasses

        /// <summary>
        /// As a struct it is copied on assignment, so changing a copy leaves the caller's result
        /// unchanged.
        /// </summary>
        public struct RayCastResult
        {
            public bool TunnelCollision;
            public Vector2 StartPosition;
            public Vector2 EndPosition;
            public Vector2 Direction;
            public float TotalDistance;
            public float Fraction;
            public Fixture EndFixture;
        }

        private enum CheckRelativePositionClippingDirectionEnum
        {
            Down = 0,
            Up = 1,
            Left = 2,
            Right = 3
        }

        /// <summary>
        /// Predicates over a single fixture or player, each returning a bool per candidate.
        /// </summary>
        public delegate bool RayCastFixtureCheck(Fixture fixture);
        public delegate bool RayCastPlayerCheck(Player player);
        public delegate float UpdateGameWorldRun(int iterations, float chunkSizeTime, float time);

        #endregion RayCastSubclasses
    }
}
