/*
 * Draws a passing background train at random intervals and shakes the camera while it passes.
 * Initialize builds a 51-piece sprite sequence: a front, seven door pieces each followed by six
 * window pieces, and a back. Draw drives everything from frame time. It counts down the wait
 * between trains, advances the train along the body's x axis, draws only the pieces inside a
 * window of length units from the body, and resets once the whole train has passed. Because the
 * timers run in Draw, timing only advances while the object is being drawn.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Code;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.States;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectTrainSpawner : ObjectData
    {
        Texture2D front;
        Texture2D door;
        Texture2D win;
        Texture2D back;
        List<Texture2D> train;

        /// <summary>
        /// Distance in Box2D units that the train's front has moved past the body's position.
        /// </summary>
        float distanceTraveled = 0f;
        bool noTrain = true;
        /// <summary>
        /// Milliseconds until the next train, picked at random between 5 and 15 seconds.
        /// </summary>
        float nextTrainTimer = Constants.RANDOM.NextFloat(5000f, 15000f);
        /// <summary>
        /// Width in Box2D units of the visible window along x, starting at the body's position.
        /// </summary>
        int length = 2;
        /// <summary>
        /// Box2D units per millisecond, or 7.5 units per second.
        /// </summary>
        float speed = 0.0075f;
        /// <summary>
        /// Milliseconds until the next camera shake while a train runs. It is not reset between
        /// trains.
        /// </summary>
        float shakeTimer = 200f;

        public ObjectTrainSpawner(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void Initialize()
        {
            this.train = new List<Texture2D>();
            this.front = Textures.GetTexture("sp_train_front");
            this.door = Textures.GetTexture("sp_train_door");
            this.win = Textures.GetTexture("sp_train_win");
            this.back = Textures.GetTexture("sp_train_back");
            
            train.Add(this.front);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            
            train.Add(this.door);
            
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);
            train.Add(this.win);

            train.Add(this.back);
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (this.noTrain)
            {
                // When the wait runs out, the train starts on this same frame. Until then the
                // method returns before drawing anything.
                if (this.nextTrainTimer <= 0f)
                {
                    this.noTrain = false;
                }
                else
                {
                    this.nextTrainTimer -= ms;
                    return;
                }
            }

            if (this.shakeTimer <= 0f)
            {
                // Fires a "CAM_S" effect every 200 ms while the train is running. Adding 200 keeps
                // any overshoot from the frame time.
                SFD.Effects.EffectHandler.PlayEffect("CAM_S", this.GetWorldPosition(), this.GameWorld, new object[] { 2f, 200f, false });
                this.shakeTimer += 200f;
            }
            else
            {
                this.shakeTimer -= ms;
            }

            // Every piece is spaced by the window texture's width divided by 26, so door, front
            // and back pieces sit on the same spacing.
            float trainPieceWidth = this.win.Width / 26f;
            this.distanceTraveled += ms * speed;
            Vector2 screenPos;
            for (int i = 0; i < this.train.Count; i++)
            {
                // Piece i trails the front by i piece widths. It is drawn only while its offset is
                // strictly between 0 and length. With a width of 0.5, piece 4 appears when
                // distanceTraveled passes 2 and disappears after 4.
                Vector2 localPos = new Vector2(distanceTraveled - i * trainPieceWidth, 0f);
                if (localPos.X < this.length && localPos.X > 0f)
                {
                    screenPos = this.Body.Position + localPos;
                    Camera.ConvertBox2DToScreen(ref screenPos, out screenPos);
                    spriteBatch.Draw(train[i], screenPos, null, Color.Gray, this.Body.Rotation, Vector2.Zero, Camera.Zoom, this.m_faceDirectionSpriteEffect, 0.0f);
                }
            }

            // The train ends once the last piece has crossed the whole window: length plus 51
            // piece widths. With a width of 0.5 that is 2 + 25.5 = 27.5 units, or about 3667 ms at
            // this speed. The random wait is added to the timer, which is at or just below 0, so
            // the overshoot carries over.
            if (this.distanceTraveled >= length + train.Count * trainPieceWidth)
            {
                this.noTrain = true;
                this.distanceTraveled = 0f;
                this.nextTrainTimer += Constants.RANDOM.NextFloat(5000f, 15000f);
            }
        }
    }
}
