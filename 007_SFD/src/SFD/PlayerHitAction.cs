/*
 * The two kinds of hit a player can deal: punch or kick.
 */
namespace SFD
{
    public enum PlayerHitAction
    {
        Punch,
        Kick
    }
}
