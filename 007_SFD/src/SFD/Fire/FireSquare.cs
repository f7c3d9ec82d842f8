using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFD.Fire
{
    /// <summary>
    /// A 2.56 x 2.56 grid cell identified by KeyX/KeyY. It holds the fire nodes and the objects
    /// tracked in that cell.
    /// </summary>
    public class FireSquare
    {
        public List<FireNode> FireNodes { get; private set; }
        public List<FireNode> TransitionFireNodes { get; private set; }
        public List<ObjectData> TrackingObjects { get; private set; }

        /// <summary>
        /// Reads Fire on every tracked object, so none may have a null Fire. Returns on the first
        /// burning one.
        /// </summary>
        public bool CheckContainsBurningTrackingObject()
        {
            for (int i = 0; i < this.TrackingObjects.Count; i++)
            {
                if (TrackingObjects[i].Fire.IsBurning)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsActive { get; set; }
        public int KeyX { get; private set; }
        public int KeyY { get; private set; }
        public const float SizeWidth = 2.56f;
        public const float SizeHeight = 2.56f;

        //External references
        private GameWorld m_gameWorld;

        public FireSquare(GameWorld gameWorld, int keyX, int keyY)
        {
            m_gameWorld = gameWorld;
            this.FireNodes = new List<FireNode>(32);
            this.TransitionFireNodes = new List<FireNode>(8);
            this.TrackingObjects = new List<ObjectData>(8);
            this.IsActive = false;

            this.KeyX = keyX;
            this.KeyY = keyY;
        }

        ~FireSquare()
        {
            
        }

        /// <summary>
        /// The lists are nulled, so any use of this square after Dispose throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            m_gameWorld = null;
            this.FireNodes.Clear();
            this.FireNodes = null;
            this.TransitionFireNodes.Clear();
            this.TransitionFireNodes = null;
            this.TrackingObjects.Clear();
            this.TrackingObjects = null;
        }

        /// <summary>
        /// Looks through the FireSquare for a
        /// FireNode with a matching owner and close position.
        /// If found, the FireNode of inputted is removed.
        /// </summary>
        /// <param name="fireNode">The FireNode to merge with an already existing one.</param>
        /// <returns>True if the FireNode has been merged with another node.
        /// If false, the FireNode still remains in the FireSquare.</returns>
        public bool CheckMergeFireNode(FireNode fireNode)
        {
            // Two nodes merge when they share OwnerBody and their body-local positions differ by
            // less than 0.08 on both axes. Two unattached nodes (both OwnerBody null) also match.
            // If fireNode is not in this list, Remove does nothing but true is still returned.
            FireNode queriedNode = null;
            for (int i = 0; i < this.FireNodes.Count; i++)
            {
                queriedNode = this.FireNodes[i];
                if (queriedNode != fireNode && queriedNode.OwnerBody == fireNode.OwnerBody)
                {
                    Vector2 delta = queriedNode.OwnerBodyPosition - fireNode.OwnerBodyPosition;
                    if (Math.Abs(delta.X) < 0.08f && Math.Abs(delta.Y) < 0.08f)
                    {
                        // The survivor keeps the smaller of the two Lifetime values.
                        queriedNode.Lifetime = Math.Min(queriedNode.Lifetime, fireNode.Lifetime);
                        this.FireNodes.Remove(fireNode);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
