using System;
using System.Linq;

namespace SFD
{
    /// <summary>
    /// A base class for network messges,
    /// responsible for keeping track of the count of the message.
    /// (using the increaseMessageCount is reccomended to increase the count once per tick)
    /// </summary>
    public class NetMessageCount
    {
        #region Variables
        //==================================================
        // Variables
        //==================================================
        private ushort m_messageCountSend = 0;
        private ushort m_messageCountReceive = 0;
        private ushort m_bigMsgReceiveCount = 0; //How many times does a big count come in without its expected to?
        #endregion
        #region Methods
        //==================================================
        // Methods
        //==================================================
        public void ResetMessageCountSendReceive()
        {
            this.m_messageCountSend = 0;
            this.m_messageCountReceive = 0;
        }
        #endregion
        #region Properties
        //==================================================
        // Properties
        //==================================================
        public ushort MessageCountSend
        {
            get
            {
                // Every read uses up a number. The first read after a reset returns 1, and the
                // ushort wraps from 65535 to 0.
                this.m_messageCountSend++;
                return this.m_messageCountSend;
            }
        }

        public ushort MessageCountReceive
        {
            get
            {
                return this.m_messageCountReceive;
            }
            set
            {
                this.m_messageCountReceive = value;
            }
        }
        #endregion
        public void IncreaseMessageCountReceive(ushort increaseCount)
        {
            // Ushort compound addition wraps silently, e.g. 65500 + 100 gives 64.
            this.m_messageCountReceive += increaseCount;

            // Values above 65485 restart at 1, e.g. 65480 + 10 = 65490 becomes 1. So this path
            // never yields 0 unless it was 0 with an increase of 0.
            if (m_messageCountReceive > (ushort.MaxValue - 50))
            {
                m_messageCountReceive = 1;
            }
        }
        /// <summary>
        /// Ushort subtraction is done in int, so the difference does not wrap. Example: receive
        /// 65400 and compare 100 gives a gap of 65300, which is above 65035 and so counts as newer.
        /// </summary>
        public bool MessageIsSameOrNewer(ushort compareMessageCount)
        {
            //Case A
            //There have been the same amount of messages sent/received in both directions
            if (compareMessageCount >= this.m_messageCountReceive)
                return true;

            //Case B
            //Handles integer overflow by simulating space around zero
            //
            //We use a large offset amount to make sure the message is actually is old
            //since it might have had a large victim of integer overflow
            if (this.m_messageCountReceive - compareMessageCount > (ushort.MaxValue - 500))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the message is newer or hasn't been received
        /// before by accounting for integer overflow.
        /// </summary>
        /// <param name="compareMessageCount">The current message count.</param>
        /// <param name="TAS">If the validation is used by TAS-sm.</param>
        /// <returns>True if the message is newer.</returns>
        public bool MessageIsNewer(ushort compareMessageCount, bool TAS)
        {
            // Unless an integer overflow occurs, or a message is dropped or received out of order
            // it's safe to assume a new message if the current received count is higher than the received count

            // Case A:
            if (compareMessageCount > this.m_messageCountReceive)
            {
                // Special case:
                // Ensures that the MessageCountReceive will reset correctly on an abnormal disconnect
                // and if a Player message comes in before the Server message (e.g. Data request to the Helper Server
                // is cancelled as the user exits the game overruled by a Player update).
                //
                // This case makes the server work as intended when a client stops the game using Task Manager.
                // As well as making sure the server does not ignore any PlayerRequests after an Object Sync.
                if (this.m_messageCountReceive == 0 && compareMessageCount - this.m_messageCountReceive > 30)
                {
                    // A jump of more than 30 from a zero count is refused twice and accepted on
                    // the third try. The counter is shared with the old-message path below, so
                    // occurrences from both paths add up.
                    this.m_bigMsgReceiveCount++;

                    if (this.m_bigMsgReceiveCount < 3)
                    {
                        // Lock the message and avoid updating the current numbers
                        return false;
                    }
                }
                // Any accepted newer message ends the streak.
                this.m_bigMsgReceiveCount = 0;

                // TAS messages (from Server or Player) are ignored if an important message is lost
                // so we need to update the message count as well
                if (TAS)
                {
                    // Calls that are not TAS leave the stored count unchanged.
                    this.m_messageCountReceive = compareMessageCount;
                }
                return true;
            }
            else
            {
                //Case B:
                //1. Ignore messages that had low enough value to merit receiveing

                // This special case is to make sure the server can catch up and include this client
                // in the snapshots after an Object Sync.
                //
                // It unlocks the server if it has been waiting for a disconnected client
                // with the problem that when a PlayerUpdate has come in several times, but the
                // ObjectRequests didn't it locks the server for a very long time.
                if (this.m_messageCountReceive - compareMessageCount > 300)
                {
                    // A message more than 300 behind is refused on its first two occurrences,
                    // unless the gap exceeds 32500.
                    this.m_bigMsgReceiveCount++;

                    if (this.m_bigMsgReceiveCount < 3)
                    {
                        // Over integer overflow we will always have a huge difference
                        if (this.m_messageCountReceive - compareMessageCount > 32500)
                        {
                            // TAS messages will not get through when the message count is too old,
                            // so when this special case occurs, TAS still needs to update the message count.
                            if (TAS)
                            {
                                this.m_messageCountReceive = compareMessageCount;
                            }
                            return true;
                        }
                        // Lock the message until we see if it comes in again
                        return false;
                    }
                    else
                    {
                        // Special case happened three times, continue as normal
                        this.m_bigMsgReceiveCount = 0;
                        // On the third occurrence a TAS call adopts the older count. The check
                        // below then sees a gap of 0 and returns false.
                        if (TAS)
                        {
                            this.m_messageCountReceive = compareMessageCount;
                        }
                    }
                }

                // A gap over 32500 is read as the sender having wrapped past 65535. For example,
                // receive 65000 and compare 20 gives 64980, which counts as newer. Equal counts
                // reach here with gap 0 and return false.
                if (this.m_messageCountReceive - compareMessageCount > 32500)
                {
                    if (TAS)
                    {
                        this.m_messageCountReceive = compareMessageCount;
                    }
                    return true;
                }

                return false;
            }
        }
    }
}
