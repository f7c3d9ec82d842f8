namespace SFD
{
    /// <summary>
    /// Wins and losses of a user during the session
    /// </summary>
    public class GameUserScore
    {
        public int TotalGames { get; set; }
        public int TotalWins { get; set; }
        public int TotalLosses { get; set; }
    }
}
