/*
 * Links one Box2D Body to its ObjectData and its numeric body ID, and filters incoming move
 * messages by a byte sequence that wraps around. SetOwner copies the ID onto the Body. Read casts
 * the body's user data back to a BodyData, so that user data has to be a BodyData or null. Dispose
 * and RemoveObjectData only clear references.
 */
namespace SFD
{
    using Box2D.XNA;
    using System;

    public class BodyData : NetMessageCount
    {
        /// <summary>
        /// Counts rejected move sequences that lag by 4 to 127. It is reset whenever a value is
        /// accepted.
        /// </summary>
        private short m_bigMsgReceiveCount;

        public ObjectData Object { get; private set; }

        public byte MoveSequence { get; private set; }

        /// <summary>
        /// Wraps around: 254 becomes 255, and 255 becomes 0.
        /// </summary>
        public void IncreaseMoveSequence()
        {
            if (this.MoveSequence < 0xff)
            {
                this.MoveSequence = (byte) (this.MoveSequence + 1);
            }
            else
            {
                this.MoveSequence = 0;
            }
        }

        /// <summary>
        /// Test-and-set that treats the byte as circular. A value is accepted and stored when it is
        /// newer, or when it trails by more than 127. For example, current 250 and value 2 differ
        /// by 248, so 2 counts as a wrapped newer value. An equal value, or one that lags by 1 to
        /// 3, is rejected. A lag of 4 to 127 is rejected until it has happened six times since the
        /// last acceptance; the sixth is accepted.
        /// </summary>
        public bool MoveSequenceTAS(byte value)
        {
            if (value > this.MoveSequence)
            {
                this.m_bigMsgReceiveCount = 0;
                this.MoveSequence = value;
                return true;
            }
            if ((this.MoveSequence - value) > 0x7f)
            {
                this.m_bigMsgReceiveCount = 0;
                this.MoveSequence = value;
                return true;
            }
            if ((this.MoveSequence - value) > 3)
            {
                this.m_bigMsgReceiveCount = (short) (this.m_bigMsgReceiveCount + 1);
                if (this.m_bigMsgReceiveCount > 5)
                {
                    this.m_bigMsgReceiveCount = 0;
                    this.MoveSequence = value;
                    return true;
                }
            }
            return false;
        }

        public int BodyID { get; private set; }

        public Body Owner { get; private set; }

        public bool IsPlayer
        {
            get
            {
                return ((this.Object != null) && this.Object.IsPlayer);
            }
        }

        /// <summary>
        /// Also stamps this record's BodyID onto the body, so both carry the same ID. A null owner
        /// just clears the link.
        /// </summary>
        public void SetOwner(Body owner)
        {
            this.Owner = owner;
            if (this.Owner != null)
            {
                this.Owner.BodyID = this.BodyID;
            }
        }

        public BodyData(int bodyId)
        {
            this.BodyID = bodyId;
            this.Object = null;
            this.MoveSequence = 0;
        }

        public void AddObjectData(ObjectData objectDataToAdd)
        {
            this.Object = objectDataToAdd;
        }

        public void RemoveObjectData(ObjectData objectDataToRemove)
        {
            this.Object = null;
        }

        public void Dispose()
        {
            this.Object = null;
            this.Owner = null;
        }

        public static BodyData Read(Body body)
        {
            return (BodyData) body.GetUserData();
        }

        public override string ToString()
        {
            return string.Format("BodyData BodyId={0}", this.BodyID);
        }
    }
}
