/*
 * A destructible wall tile whose animation frame stands for its damage stage. On a non-client
 * owner, a projectile hit has a 15% chance, and an explosion with an impact percentage above 0.9
 * always succeeds, to advance the frame by one through a synced method. This can happen only while
 * the frame is below 2. Off the server, UpdateObject watches the frame and plays the material's
 * destroy effect and sounds each time it changes.
 */
namespace SFD.Objects
{
	public class ObjectTileWall : ObjectDestructible
	{
		private int m_lastFrame = -1;

		public ObjectTileWall(ObjectDataStartParams startParams)
			: base(startParams, "", new string[0])
		{
		}

		public ObjectTileWall(ObjectDataStartParams startParams, string replacementID, params string[] debrisIDs)
			: base(startParams, replacementID, debrisIDs)
		{
		}

		public override void Initialize()
		{
			// Set before base.Initialize runs.
			DoMergeProjectileHitsForStaticTiles = false;
			base.Initialize();
			if (base.GameOwner != GameOwnerEnum.Server)
			{
				// Only non-server owners poll the frame, since the poll exists only to play
				// effects and sounds.
				EnableUpdateObject();
			}
		}

		public override void ProjectileHit(SFD.Projectiles.Projectile projectile, SFD.Projectiles.ProjectileHitEventArgs e)
		{
			// Every projectile hit is marked as handled here, whether or not it causes damage.
			e.CustomHandled = true;
			// Only frames 0 and 1 can advance, so damage stops once frame 2 is reached.
			if (base.GameOwner != GameOwnerEnum.Client && CurrentAnimation.CurrentFrame < 2 && Constants.RANDOM.NextFloat() < 0.15f)
			{
				Damage();
			}
		}

		public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
		{
			if (base.GameOwner != GameOwnerEnum.Client && CurrentAnimation.CurrentFrame < 2 && explosionData.ExplosionImpactPercentage > 0.9f)
			{
				Damage();
			}
		}

		public override void UpdateObject(float ms)
		{
			// The first update just records the current frame, so a wall that loads already
			// damaged plays no effects.
			if (m_lastFrame == -1)
			{
				m_lastFrame = CurrentAnimation.CurrentFrame;
			}
			if (m_lastFrame != CurrentAnimation.CurrentFrame)
			{
				m_lastFrame = CurrentAnimation.CurrentFrame;
				SFD.Effects.EffectHandler.PlayEffect(Tile.Material.DestroyEffect, GetWorldPosition(), base.GameWorld);
				SoundHandler.PlaySound(Tile.Material.DestroySound, GetWorldPosition(), base.GameWorld);
				SoundHandler.PlaySound(Tile.Material.Hit.Projectile.HitSound, GetWorldPosition(), base.GameWorld);
			}
		}

		private void Damage()
		{
			// Sends the next frame index through a synced method stamped with the world's elapsed
			// time, so other peers apply the same frame change.
			SyncedMethod(new ObjectDataSyncedMethod(ObjectDataSyncedMethod.Methods.AnimationSetFrame, base.GameWorld.ElapsedTotalTime, CurrentAnimation.CurrentFrame + 1, true));
		}
	}
}
