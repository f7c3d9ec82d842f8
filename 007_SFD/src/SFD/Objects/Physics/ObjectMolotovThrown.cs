/*
 * Thrown molotov physics object. On a non-client owner it destroys itself on a new contact point,
 * on overlap with any player other than the recorded thrower, or on any impact, projectile or
 * explosion damage. Destruction triggers a fireplosion, adds fire nodes (on non-clients only) and
 * plays a breaking-glass sound (off the server only). A nested TrailSpawner, created only off the
 * server, plays a trail effect along the bottle's path every update, scaled by
 * Constants.EFFECT_LEVEL. The object joins the world's portal tracking list in Initialize and
 * leaves it in OnRemoveObject. Melee hits are cancelled for the first 100 ms.
 */
using System;

namespace SFD.Objects
{
	public class ObjectMolotovThrown : ObjectData
	{
		/// <summary>
		/// Plays an effect at a point fixed on a body, filling in evenly spaced effects along the
		/// path when the body moves far between updates.
		/// </summary>
		private class TrailSpawner
		{
			private Box2D.XNA.Body body;

			/// <summary>
			/// Spacing between trail effects in Box2D units: 6 world units at effect level 3 or
			/// higher, otherwise 8.
			/// </summary>
			private float distanceSpawn;

			private GameWorld gameWorld;

			/// <summary>
			/// A move longer than 26 world units in one update gets a spawn count of 0, so only a
			/// single effect is played at the current point.
			/// </summary>
			private float maxDistanceSpawn;

			/// <summary>
			/// Countdown in ms. It forces an effect at least every 100 ms, even when the body
			/// barely moves.
			/// </summary>
			private float nextTrace;

			private string effect = "";

			private Microsoft.Xna.Framework.Vector2 lastBodyPosition = Microsoft.Xna.Framework.Vector2.Zero;

			private Microsoft.Xna.Framework.Vector2 localOffset = Microsoft.Xna.Framework.Vector2.Zero;

			/// <summary>
			/// Loaded once, on the first construction, and shared by every instance.
			/// </summary>
			private static Microsoft.Xna.Framework.Graphics.Texture2D m_texture;

			private static Microsoft.Xna.Framework.Vector2 m_textureOrigin;

			public TrailSpawner(GameWorld gameWorld, Box2D.XNA.Body body, Microsoft.Xna.Framework.Vector2 localOffset, string effect)
			{
				if (Constants.EFFECT_LEVEL >= 3)
				{
					distanceSpawn = Converter.ConvertWorldToBox2D(6f);
				}
				else
				{
					distanceSpawn = Converter.ConvertWorldToBox2D(8f);
				}
				maxDistanceSpawn = Converter.ConvertWorldToBox2D(26f);
				this.gameWorld = gameWorld;
				this.body = body;
				this.localOffset = localOffset;
				this.effect = effect;
				lastBodyPosition = body.GetWorldPoint(localOffset);
				if (m_texture == null)
				{
					m_texture = SFD.Tiles.Textures.GetTexture("FireCloudA");
					m_textureOrigin = new Microsoft.Xna.Framework.Vector2((float)m_texture.Width * 0.5f, (float)m_texture.Height * 0.5f);
				}
			}

			public void Update(float ms)
			{
				// Trail effects are visual only, so a server skips them entirely.
				if (gameWorld.GameOwner == GameOwnerEnum.Server)
				{
					return;
				}
				nextTrace -= ms;
				float distanceMoved = 0f;
				Microsoft.Xna.Framework.Vector2 worldPoint = body.GetWorldPoint(localOffset);
				// Below effect level 2 the distance stays 0, so effects come only from the 100 ms
				// timer, one at a time.
				if (Constants.EFFECT_LEVEL >= 2)
				{
					distanceMoved = Microsoft.Xna.Framework.Vector2.Distance(worldPoint, lastBodyPosition);
				}
				if (nextTrace <= 0f || distanceMoved > distanceSpawn)
				{
					// Example at level 3: a move of 18 world units over 6-unit spacing gives
					// round(3) = 3 effects, 6 units apart. Below level 3: 24 units over 8-unit
					// spacing gives 3, and halving 1.5 away from zero gives 2 effects, 12 units
					// apart.
					int spawnCount = ((distanceMoved > maxDistanceSpawn) ? 0 : ((int)Math.Round(distanceMoved / distanceSpawn)));
					if (Constants.EFFECT_LEVEL < 3)
					{
						spawnCount = (int)Math.Round((float)spawnCount * 0.5f, MidpointRounding.AwayFromZero);
					}
					// One random jitter of up to 2 world units on each axis is shared by every
					// effect in this batch.
					Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(Constants.RANDOM.NextFloat(-2f, 2f), Constants.RANDOM.NextFloat(-2f, 2f));
					// A count of 0 or 1 plays a single effect at the current point.
					if (spawnCount > 1)
					{
						float spawnSpacing = distanceMoved / (float)spawnCount;
						Microsoft.Xna.Framework.Vector2 moveDirection = worldPoint - lastBodyPosition;
						moveDirection.Normalize();
						int spawnIndex = 1;
						while (spawnIndex <= spawnCount)
						{
							// Steps forward from the last anchor point, so the final effect in the
							// loop lands on the current point.
							SFD.Effects.EffectHandler.PlayEffect(effect, Converter.ConvertBox2DToWorld(lastBodyPosition + moveDirection * spawnSpacing * (float)spawnIndex) + position, gameWorld);
							spawnIndex++;
						}
					}
					else
					{
						SFD.Effects.EffectHandler.PlayEffect(effect, Converter.ConvertBox2DToWorld(worldPoint) + position, gameWorld);
					}
					// Every spawn resets the timer and moves the anchor to the current point, so
					// the next move is measured from here.
					nextTrace = 100f;
					lastBodyPosition = worldPoint;
				}
			}

			public void Dispose()
			{
				// Releases the references so the spawner no longer holds the body or the world.
				body = null;
				gameWorld = null;
			}
		}

		/// <summary>
		/// Milliseconds accumulated since updates were enabled.
		/// </summary>
		private float m_lifetime;

		/// <summary>
		/// Melee hits on the bottle are cancelled while this is still positive, which covers the
		/// first 100 ms.
		/// </summary>
		private float m_timeBeforeEnablePlayerHit = 100f;

		/// <summary>
		/// Player ID skipped by the overlap check. It is reset to 0 once the bottle is older than
		/// 250 ms, after which the thrower can set it off too.
		/// </summary>
		internal int PlayerOwnerID;

		private Microsoft.Xna.Framework.Vector2 m_lastPosition = Microsoft.Xna.Framework.Vector2.Zero;

		private TrailSpawner m_trailSpawner;

		public ObjectMolotovThrown(ObjectDataStartParams startParams)
			: base(startParams)
		{
		}

		public override void Initialize()
		{
			EnableUpdateObject();
			base.GameWorld.PortalsObjectsToKeepTrackOf.Add(this);
			// The spin is multiplied by ten at launch.
			base.Body.SetAngularVelocity(base.Body.GetAngularVelocity() * 10f);
			m_lastPosition = base.Body.GetPosition();
			// Marks the body as a Box2D bullet, giving it continuous collision against other
			// bodies while it moves fast.
			base.Body.SetBullet(isBullet: true);
			if (base.GameOwner != GameOwnerEnum.Server)
			{
				// The trail point sits 5 world units along the body's local y axis.
				m_trailSpawner = new TrailSpawner(base.GameWorld, base.Body, new Microsoft.Xna.Framework.Vector2(0f, Converter.ConvertWorldToBox2D(5f)), "FNDTRA");
			}
		}

		public override void OnRemoveObject()
		{
			base.GameWorld.PortalsObjectsToKeepTrackOf.Remove(this);
		}

		public override void BeforePlayerMeleeHit(Player player, PlayerBeforeHitEventArgs e)
		{
			if (m_timeBeforeEnablePlayerHit > 0f)
			{
				e.Cancel = true;
			}
		}

		public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
		{
			base.PlayerMeleeHit(player, e);
			if (base.GameOwner != GameOwnerEnum.Client)
			{
				Destroy();
			}
		}

		public override void UpdateObject(float ms)
		{
			m_lifetime += ms;
			m_timeBeforeEnablePlayerHit -= ms;
			if (m_lifetime > 250f)
			{
				// From here on, the overlap check below treats the thrower like any other player.
				PlayerOwnerID = 0;
			}
			if (m_trailSpawner != null)
			{
				m_trailSpawner.Update(ms);
			}
		}

		public override void UpdateObjectBeforeBox2DStep(float timestep)
		{
			// Only a non-client owner decides on destruction. The loop stops at the first
			// overlapping player, since Destroy has already been called.
			if (base.GameOwner == GameOwnerEnum.Client)
			{
				return;
			}
			Microsoft.Xna.Framework.Vector2 position = base.Body.GetPosition();
			foreach (Player player in base.GameWorld.Players)
			{
				if (player.GetID() != PlayerOwnerID)
				{
					player.GetAABBWhole(out var aabb);
					if (aabb.Contains(ref position))
					{
						Destroy();
						break;
					}
				}
			}
			m_lastPosition = position;
		}

		public override void SolveImpactContactHit(Box2D.XNA.Contact contact, ObjectData otherObject, Box2D.XNA.Fixture myFixture, Box2D.XNA.Fixture otherFixture, ref Box2D.XNA.WorldManifold worldManifold, ref Box2D.XNA.FixedArray2<Box2D.XNA.PointState> pointStates, ref Box2D.XNA.Manifold manifold)
		{
			// Only newly added contact points react, and the two manifold slots are checked.
			for (int i = 0; i <= 1; i++)
			{
				if (pointStates[i] != Box2D.XNA.PointState.Add)
				{
					continue;
				}
				if (base.GameOwner != GameOwnerEnum.Client)
				{
					// Glass sheets are broken without destroying the bottle. Anything else
					// destroys the bottle. Either way, the first new point decides the outcome.
					if (otherObject.MapObjectID.StartsWith("GLASSSHEET"))
					{
						otherObject.Destroy();
					}
					else
					{
						Destroy();
					}
					break;
				}
				if (otherObject.MapObjectID.StartsWith("GLASSSHEET"))
				{
					// On a client, contacts with glass sheets are disabled, so the bottle does not
					// bounce off glass locally before the owner's result arrives.
					contact.SetEnabled(false);
				}
			}
		}

		public override void TakeImpactDamage(float damage)
		{
			base.TakeImpactDamage(damage);
			if (base.GameOwner != GameOwnerEnum.Client)
			{
				Destroy();
			}
		}

		public override void TakePlayerImpactDamage(float damage)
		{
			base.TakePlayerImpactDamage(damage);
			if (base.GameOwner != GameOwnerEnum.Client)
			{
				Destroy();
			}
		}

		public override void TakeProjectileDamage(SFD.Projectiles.Projectile projectile)
		{
			base.TakeProjectileDamage(projectile);
			if (base.GameOwner != GameOwnerEnum.Client)
			{
				Destroy();
			}
		}

		public override void TakeExplosionDamage(float damage)
		{
			base.TakeExplosionDamage(damage);
			if (base.GameOwner != GameOwnerEnum.Client)
			{
				Destroy();
			}
		}

		public override void OnDestroyObject()
		{
			// The fire point is pulled back by 0.3 Box2D units against the direction of travel
			// before being passed on.
			Microsoft.Xna.Framework.Vector2 firePosition = base.Body.GetPosition() - Microsoft.Xna.Framework.Vector2.Normalize(base.Body.GetAverageLinearVelocity()) * 0.3f;
			float diameterWorld = 10f;
			base.GameWorld.TriggerFireplosion(Converter.ConvertBox2DToWorld(firePosition), diameterWorld);
			if (base.GameOwner != GameOwnerEnum.Client)
			{
				// Fire nodes are created only on a non-client owner and are pushed along the
				// bottle's velocity scaled by 0.04.
				base.GameWorld.FireGrid.AddFireNodes(firePosition, 3f, 0.5f, 22, SFD.Fire.FireNodeTypeEnum.Molotov, base.Body.GetAverageLinearVelocity() * 0.04f);
			}
			if (base.GameOwner != GameOwnerEnum.Server)
			{
				SoundHandler.PlaySound("BreakGlassSmall", GetWorldPosition(), base.GameWorld);
			}
		}

		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float ms)
		{
			// Draws every decal in gray, at its local offset when it has one, using the negated
			// body angle as its rotation.
			for (int i = 0; i < m_objectDecals.Count; i++)
			{
				ObjectDecal objectDecal = m_objectDecals[i];
				Microsoft.Xna.Framework.Vector2 position = (objectDecal.HaveOffset ? base.Body.GetWorldPoint(objectDecal.LocalOffset) : base.Body.Position);
				Camera.ConvertBox2DToScreen(ref position, out position);
				float rotation = 0f - base.Body.GetAngle();
				spriteBatch.Draw(objectDecal.Texture, position, null, Microsoft.Xna.Framework.Color.Gray, rotation, objectDecal.TextureOrigin, Camera.Zoom, m_faceDirectionSpriteEffect, 0f);
			}
		}

		public override void Dispose()
		{
			// The trail spawner exists only off the server, so it is disposed and cleared only
			// when present.
			if (!IsDisposed && m_trailSpawner != null)
			{
				m_trailSpawner.Dispose();
				m_trailSpawner = null;
			}
			base.Dispose();
		}
	}
}
