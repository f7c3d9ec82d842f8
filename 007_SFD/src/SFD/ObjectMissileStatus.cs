/*
 * The missile states an object can be in, from normal to thrown.
 */
namespace SFD
{
    public enum ObjectMissileStatus
    {
        Normal,
        Inactive,
        Debris,
        Dropped,
        Thrown
    }
}
