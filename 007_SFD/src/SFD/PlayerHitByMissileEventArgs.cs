/*
 * Plain data for a player hit by a missile: the hit normal, the player's new Box2D position,
 * linear and angular velocity and angle, the relative velocity, the hit type, and the damage to
 * the player and to the missile.
 */
using System.Media;
using SFD.States;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Weapons;
using SFD.Tiles;
using SFD.Objects;
using SFD.Materials;
using Microsoft.Xna.Framework.Input;
namespace SFD
{
    public class PlayerHitByMissileEventArgs
    {
        public Vector2 HitNormal;
        public Vector2 NewBox2DPosition;
        public Vector2 NewLinearVelocity;
        public Vector2 RelativeVelocity;
        public float NewAngularVelocity;
        public float NewAngle;
        public Player.MissileHitType HitType;
        public float PlayerDamage;
        public float MissileImpactDamage;
    }
}
