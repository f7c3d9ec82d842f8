namespace SFD
{
    /// <summary>
    /// Slot counts of one team, used when evening and shuffling teams
    /// </summary>
    public class TeamValues
    {
        public Team Team { get; private set; }
        public int SlotsOccupied { get; set; }
        public int OpenSlotsLeft { get; set; }
        public int TotalSlots { get; set; }

        public TeamValues(Team team)
        {
            this.Team = team;
            this.SlotsOccupied = 0;
            this.OpenSlotsLeft = 0;
            this.TotalSlots = 0;
        }
    }
}
