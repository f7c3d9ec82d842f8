using Box2D.XNA;

namespace SFD
{
    /// <summary>
    /// A pair of portal fixtures: a player entering Source in EnterDirection comes out of Destination in ExitDirection.
    /// </summary>
    public class GameWorldPortal
    {
        public Fixture Source { get; set; }
        public Fixture Destination { get; set; }
        public PlayerMovement EnterDirection { get; set; }
        public PlayerMovement ExitDirection { get; set; }

        public GameWorldPortal(Fixture source, Fixture destination, PlayerMovement enterDirection, PlayerMovement exitDirection)
        {
            this.Source = source;
            this.Destination = destination;
            this.EnterDirection = enterDirection;
            this.ExitDirection = exitDirection;
        }

        public void Clear()
        {
            this.Source = null;
            this.Destination = null;
        }
    }
}
