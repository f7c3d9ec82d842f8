namespace SFD
{
    /// <summary>
    /// One of the eight places in a game: open, closed or occupied by a user, with its team
    /// </summary>
    public class GameSlot
    {
        public enum State
        {
            Closed = 0,
            Open = 1,
            Occupied = 2
        }

        public int GameSlotIndex { get; private set; }
        public State CurrentState { get; set; }
        public Team CurrentTeam { get; set; }
        public Team NextTeam { get; set; }
        public GameUser GameUser { get; set; }

        public bool IsOpen { get { return this.CurrentState == State.Open; } }
        public bool IsClosed { get { return this.CurrentState == State.Closed; } }
        public bool IsOccupied { get { return this.CurrentState == State.Occupied; } }

        public GameSlot(int gameSlotIndex)
        {
            this.GameSlotIndex = gameSlotIndex;
            this.CurrentState = State.Closed;
            this.CurrentTeam = Team.Independent;
            this.NextTeam = Team.Independent;
            this.GameUser = null;
        }

        /// <summary>
        /// Removes the user from the slot; an occupied slot becomes open
        /// </summary>
        public void ClearGameUser()
        {
            this.GameUser = null;
            if (this.CurrentState == State.Occupied)
            {
                this.CurrentState = State.Open;
            }
        }
    }
}
