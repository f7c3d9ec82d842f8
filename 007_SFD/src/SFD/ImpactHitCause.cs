/*
 * Lists the sources an impact hit can be attributed to.
 */
namespace SFD
{
    public enum ImpactHitCause
    {
        CollisionEvent,
        Box2DSimulation,
        ServerPlayerEvent
    }
}
