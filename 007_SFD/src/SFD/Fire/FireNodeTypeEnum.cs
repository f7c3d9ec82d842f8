/*
 * Names four fire node kinds, three named after weapons.
 */
namespace SFD.Fire
{
    public enum FireNodeTypeEnum
    {
        Default,
        Flamethrower,
        Molotov,
        FlareGun
    }
}
