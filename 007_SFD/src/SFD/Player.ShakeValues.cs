using System;

using Microsoft.Xna.Framework;
using Box2D.XNA;

using SFD.States;
using SFD.Effects;
using SFD.Weapons;
using SFD.Tiles;
using SFD.Projectiles;
using SFD.Materials;

namespace SFD
{
    /// <summary>
    /// Player class
    /// </summary>
    public partial class Player
    {
        /// <summary>
        /// Contains values used for the shake sequence of a player.
        /// </summary>
        public class ShakeValues
        {
            /// <summary>The time in ms when a new shake should occur</summary>
            public const float SHAKE_INTERVAL = 25;

            /// <summary>The intensity in pixels when shaking</summary>
            public const float SHAKE_INTENSITY = 0.5f;

            /// <summary>Gets or sets the shake timer.</summary>
            public float Timer
            {
                get;
                set;
            }

            /// <summary>Gets or sets the shake direction.</summary>
            public float Direction
            {
                get;
                set;
            }
            /// <summary>Gets or sets the total shake time. The duration of this player shaking.</summary>
            public float TimerTotal
            {
                get;
                set;
            }
            public ShakeValues()
            {
                this.Direction = 1;
                this.TimerTotal = 0;
                this.Timer = 0;
            }

            public void UpdateTotalTime(float ms)
            {
                if (this.TimerTotal > 0)
                {
                    this.TimerTotal -= ms;
                    if (this.TimerTotal <= 0)
                    {
                        this.TimerTotal = 0;
                        // Leaves a full interval for the next Start before its first flip.
                        // Direction is not reset, so a new shake may begin at -1.
                        this.Timer = ShakeValues.SHAKE_INTERVAL;
                    }
                }
            }

            public void UpdateShake(float ms)
            {
                if (this.TimerTotal > 0)
                {
                    this.Timer -= ms;
                    if (this.Timer <= 0)
                    {
                        this.Direction *= -1f;
                        //This will do enough steps while shaking every 25ms
                        this.Timer += (Math.Abs(this.Timer) / ShakeValues.SHAKE_INTERVAL + 1) * ShakeValues.SHAKE_INTERVAL;
                    }
                }
            }

            public Vector2 ApplyShake(Vector2 drawPos)
            {
                if (this.TimerTotal > 0)
                {
                    // Offset is horizontal only, ±0.5 px.
                    drawPos += new Vector2(Player.ShakeValues.SHAKE_INTENSITY * this.Direction, 0);
                }
                return drawPos;
            }

            /// <summary>
            /// Overwrites any remaining time instead of adding to it. The default 150 ms spans six
            /// 25 ms flips.
            /// </summary>
            public void Start(float time = 150)
            {
                this.TimerTotal = time;
            }
        }
    }
}
