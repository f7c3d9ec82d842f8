/*
 * Three bullet outcomes: None is 0 and the default, then Absorb 1, Deflect 2.
 */
namespace SFD.Weapons;

public enum DeflectBulletType
{
    None,
    Absorb,
    Deflect
}
