/*
 * Turns a string effect id and a world position into particle and visual effect objects, or sends
 * the request over the network when running as the server. PlayEffect is the entry point: on a
 * server it only sends a MessageType.Effect message carrying the id, the position and any extra
 * parameters, and in every other case it calls CreateEffect and adds the resulting array to the
 * world's GameEffects. CreateEffect is a large switch over ids that builds arrays of Chunk, Cloud,
 * Spark, AnimatedEffect, fire and text effects, and for many ids it scales how many it builds by
 * Constants.EFFECT_LEVEL. A few ids act directly on a player or the camera and return no effects.
 * The GetRandom helpers supply the random directions, offsets and sprite ids those effects use,
 * and Load must store the game before any server-side PlayEffect call.
 */
namespace SFD.Effects {
	using SFD.Weapons;
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using SFD.Fire;

	/// <summary>
	/// Static, so the game reference and the helpers are shared by every caller in the process.
	/// </summary>
	public static class EffectHandler {
		/// <summary>
		/// Set only by Load and read only on the server path of PlayEffect to reach m_game.Server;
		/// the client path never touches it.
		/// </summary>
		private static GameSFD m_game;

		/// <summary>
		/// Must run before any PlayEffect call made while the world's GameOwner is Server, because
		/// that path dereferences m_game.Server and a null field would throw.
		/// </summary>
		public static void Load(GameSFD game) {
			m_game = game;
		}

		/// <summary>
		/// Used when an effect needs no extra parameters; a call with just the id, position and
		/// world binds here rather than to the params overload. On a server nothing is drawn
		/// locally and the effect only goes out as a network message; elsewhere CreateEffect is
		/// called with a null args array, so any id whose case reads args fails inside
		/// CreateEffect's try block and is logged as an error instead of producing effects.
		/// </summary>
		public static void PlayEffect(string effectId, Vector2 worldPosition, GameWorld gameWorld) {
			// Checked before anything else because both branches read gameWorld, the first for
			// GameOwner and the second for GameEffects.
			if (gameWorld == null)
				throw new Exception("Error: GameWorld musn't be null when calling PlayEffect");

			// The server branch and the local branch are exclusive: a server never builds effect
			// objects through this method, it only broadcasts the id and position.
			if (gameWorld.GameOwner == GameOwnerEnum.Server)
				m_game.Server.SendMessage(MessageType.Effect, new NetMessage.Effect.Data(effectId, worldPosition));
			else
				gameWorld.GameEffects.Add(CreateEffect(effectId, worldPosition, gameWorld, null));
		}

		/// <summary>
		/// Same routing as the parameterless overload, but the extra values travel with the effect:
		/// on a server they are wrapped for the network message, locally they become CreateEffect's
		/// args, which the individual cases read by index and unbox.
		/// </summary>
		public static void PlayEffect(string effectId, Vector2 worldPosition, GameWorld gameWorld, params object[] effectParams) {
			if (gameWorld == null)
				throw new Exception("Error: GameWorld musn't be null when calling PlayEffect");

			// NewObjectData is built with NewObjectType.Generic around the raw parameter array so
			// the message can carry the same values that CreateEffect later reads from args.
			if (gameWorld.GameOwner == GameOwnerEnum.Server) {
				NewObjectData newObjectData = new NewObjectData(NewObjectType.Generic, effectParams);
				m_game.Server.SendMessage(MessageType.Effect, new NetMessage.Effect.Data(effectId, worldPosition, newObjectData));
			}
			else
				gameWorld.GameEffects.Add(CreateEffect(effectId, worldPosition, gameWorld, effectParams));
		}

		/// <summary>
		/// Returns an array of new effect objects for the id, or an empty array when the world is
		/// loading, the id is unknown, a required lookup fails or construction throws. Callers add
		/// the array to GameEffects, so an empty array simply adds nothing. Each path through the
		/// switch calls effects.Set at most once, and that call replaces the collection's array, so
		/// the result is exactly the arguments of that one Set call.
		/// </summary>
		public static BaseEffect[] CreateEffect(string effectId, Vector2 worldPosition, GameWorld gameWorld, params object[] args) {
			// Starting with capacity 0 means every early return and every path that never calls
			// Set yields a zero-length array rather than null.
			EffectCollection effects = new EffectCollection(0);

			// While the world is loading, nothing is built and the empty array is returned, so
			// effects requested during loading are dropped, not queued.
			if (gameWorld.InLoading)
				return effects.Get();

			// The whole switch sits in one try so that a wrong-type unbox from args, a null args
			// array or a missing index in any case is caught and logged. Because Set is called
			// only after all its arguments are constructed, an exception while building them
			// leaves the collection empty.
			try {
				// Only the two cloth cases overwrite this; in every other case it stays White and
				// is not read.
				Color effectColor = Color.White;
				// Ids are matched exactly and case-sensitively; an id that matches no label falls
				// to the default branch, which logs a warning and returns the empty array.
				switch (effectId) {
					case "F_S":
						effects.Set(new Chunk(worldPosition, Color.LightGray, 1f));
						break;
					// Four dust clouds, two at the given point and two shifted 2 units left and
					// right, each with a negative Y velocity component and the outer ones drifting
					// outward in X, plus two light gray chunks.
					case "H_T":
						effects.Set(new Cloud(new Vector2(worldPosition.X + 2f, worldPosition.Y), new Vector2(1f, -2f), Constants.COLORS.EFFECT_DUST, 1f),
									new Cloud(new Vector2(worldPosition.X, worldPosition.Y), new Vector2(0f, -1f), Constants.COLORS.EFFECT_DUST, 1f),
									new Cloud(new Vector2(worldPosition.X, worldPosition.Y), new Vector2(0f, -1f), Constants.COLORS.EFFECT_DUST, 1f),
									new Cloud(new Vector2(worldPosition.X - 2f, worldPosition.Y), new Vector2(-1f, -2f), Constants.COLORS.EFFECT_DUST, 1f),
									new Chunk(worldPosition, Color.LightGray, 1f),
									new Chunk(worldPosition, Color.LightGray, 1f));
						break;
					// The two ids share one branch and produce identical results: a splatter
					// animation chosen by GetRandomId plus two blood clouds with random directions
					// and three blood chunks.
					case "HIT_S":
					case "BLD":
						effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("splatter", 1, 3), worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f, 0f),
									new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_BLOOD, 1f),
									new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_BLOOD, 1f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 2f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f));
						break;
					// A lighter version of the shared blood branch above: one cloud and two
					// chunks, with no animation.
					case "HIT_U":
					case "HIT_B":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_BLOOD, 1f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 2f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f));
						break;
					// Uses a Gib animation at scale 1.5 with two clouds at 1.5 and five blood
					// chunks, more pieces than the plain hit cases.
					case "GIB":
						effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("Gib", 1, 3), worldPosition, Constants.COLORS.EFFECT_BLOOD, 1.5f, 0f),
									new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_BLOOD, 1.5f),
									new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_BLOOD, 1.5f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 2f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f),
									new Chunk(worldPosition, Constants.COLORS.EFFECT_BLOOD, 1f));
						break;
					case "BulletHitDefault":
						// The level switches in this method treat 3 as the richest set and 2 as a
						// middle set, and every other value, including 0, 1 and anything above 3,
						// falls to default. For this id that gives six, three and two effects
						// respectively.
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f));
								break;
						}
						break;
					// Same structure and counts as BulletHitDefault, with the wood color for both
					// chunks and clouds.
					case "BulletHitWood":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_WOOD, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_WOOD, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_WOOD, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_WOOD, 1f));
								break;
						}
						break;
					// Every level keeps the Sparks animation and one dust cloud; the level only
					// changes how many Spark objects are added (four, two or one) and whether a
					// second cloud is added.
					case "BulletHitMetal":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("Sparks", 1, 3), worldPosition, Color.White, 1f, 0f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f));
								break;
							case 2:
								effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("Sparks", 1, 3), worldPosition, Color.White, 1f, 0f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f));
								break;
							default:
								effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("Sparks", 1, 3), worldPosition, Color.White, 1f, 0f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f));
								break;
						}
						break;
					// Paper hits mix white clouds and chunks with ShredEffect pieces placed by
					// GetRandomPosition within 16 units of the hit point; the level sets three,
					// two or one shred.
					case "BulletHitPaper":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)));
								break;
							case 2:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)));
								break;
							default:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Chunk(worldPosition, Color.White, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)));
								break;
						}
						break;
					// Mirrors BulletHitPaper exactly, but every piece uses the same RGB color (32,
					// 160, 72) instead of white, including the ShredEffect overload that takes a
					// color.
					case "BulletHitMoney":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), new Color(32, 160, 72), 1f),
											new Chunk(worldPosition, new Color(32, 160, 72), 2f),
											new Chunk(worldPosition, new Color(32, 160, 72), 1f),
											new Chunk(worldPosition, new Color(32, 160, 72), 2f),
											new Chunk(worldPosition, new Color(32, 160, 72), 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), new Color(32, 160, 72)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), new Color(32, 160, 72)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), new Color(32, 160, 72)));
								break;
							case 2:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), new Color(32, 160, 72), 1f),
											new Chunk(worldPosition, new Color(32, 160, 72), 2f),
											new Chunk(worldPosition, new Color(32, 160, 72), 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), new Color(32, 160, 72)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), new Color(32, 160, 72)));
								break;
							default:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), new Color(32, 160, 72), 1f),
											new Chunk(worldPosition, new Color(32, 160, 72), 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), new Color(32, 160, 72)));
								break;
						}
						break;
					// Both ids share this branch, and unlike most hit cases it ignores
					// EFFECT_LEVEL: it always yields one cloud and three shreds in the cloth
					// color.
					case "CL_H":
					case "BulletHitCloth":
						effectColor = Constants.COLORS.EFFECT_CLOTH;
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), effectColor, 1f),
									new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
									new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
									new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor));
						break;
					// Unlike BulletHitDefault, level 2 here keeps two clouds, so the counts are
					// six, four and two effects.
					case "BulletHitDirt":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DIRT, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DIRT, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DIRT, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DIRT, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DIRT, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DIRT, 1f));
								break;
						}
						break;
					// Only level 3 gets the extra sparks; levels 2 and below share the default of
					// one animation and one spark, each spark using a 0.35 value where bullet
					// metal hits use 0.1.
					case "S_P":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("Sparks", 1, 3), worldPosition, Color.White, 1f, 0f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.35f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.35f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.35f));
								break;
							default:
								effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("Sparks", 1, 3), worldPosition, Color.White, 1f, 0f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.35f));
								break;
						}
						break;
					// Yields three wood chunks at level 3 and two otherwise; there is no cloud in
					// either set.
					case "W_P":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f));
								break;
						}
						break;
					// Destruction sets are larger than hit sets: level 3 gives eight dust chunks
					// and three white clouds, level 2 six chunks and two clouds, and default three
					// chunks and two clouds.
					case "DestroyDefault":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
						}
						break;
					// Same cloud counts as DestroyDefault, but the chunks use the wood color with
					// counts of eight, six and three.
					case "DestroyWood":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_WOOD, 2f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
						}
						break;
					// Metal destruction uses dust chunks plus sparks: two sparks (0.15 and 0.1) at
					// levels 3 and 2, one spark at 0.15 otherwise, with clouds dropping from three
					// to two.
					case "DestroyMetal":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.15f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.15f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 2f),
											new Chunk(worldPosition, Constants.COLORS.EFFECT_DUST, 1f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.15f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f));
								break;
						}
						break;
					// Shreds scatter within 24 units and PaperEffect pieces within 16 units of the
					// point; level 3 builds eighteen effects, level 2 thirteen and default seven,
					// and default has no PaperEffect at all.
					case "DestroyPaper":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new PaperEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new PaperEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new PaperEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)));
								break;
							case 2:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new PaperEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new PaperEffect(EffectHandler.GetRandomPosition(worldPosition, 16f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)));
								break;
							default:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 24f)));
								break;
						}
						break;
					// Only two tiers here: level 3 and everything else, with the cloth color set
					// once and shared by all clouds, chunks and shreds.
					case "DestroyCloth":
						effectColor = Constants.COLORS.EFFECT_CLOTH;
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), effectColor, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), effectColor, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), effectColor, 1f),
											new Chunk(worldPosition, effectColor, 2f),
											new Chunk(worldPosition, effectColor, 1f),
											new Chunk(worldPosition, effectColor, 1f),
											new Chunk(worldPosition, effectColor, 2f),
											new Chunk(worldPosition, effectColor, 1f),
											new Chunk(worldPosition, effectColor, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor));
								break;
							default:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), effectColor, 1f),
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), effectColor, 1f),
											new Chunk(worldPosition, effectColor, 2f),
											new Chunk(worldPosition, effectColor, 1f),
											new Chunk(worldPosition, effectColor, 1f),
											new Chunk(worldPosition, effectColor, 1f),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor),
											new ShredEffect(EffectHandler.GetRandomPosition(worldPosition, 16f), effectColor));
								break;
						}
						break;
					// Glass yields white chunks only, six, four or two of them depending on level.
					case "DestroyGlass":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f));
								break;
							case 2:
								effects.Set(new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f));
								break;
							default:
								effects.Set(new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f));
								break;
						}
						break;
					// Expects args[0] to be a Player and args[1] a string passed to
					// MuzzleFlashDynamic; a null or short args array, or other types, throws and
					// is caught as a failed effect.
					case "MZLED":
						Player muzzlePlayer = (Player) args[0];
						Vector2 muzzleDirection;
						// The out parameter overwrites worldPosition with the weapon's muzzle
						// position, so the position the caller passed is ignored for this id. If
						// the player reports no muzzle information, nothing is set and the empty
						// array is returned.
						if (muzzlePlayer.GetWeaponInformation(Player.WeaponInformationType.MuzzlePosition, out worldPosition, out muzzleDirection)) {
							// Smoke clouds move along the muzzle direction scaled by 2; level 3
							// adds a second, smaller cloud before the flash, lower levels keep
							// only the 1.25-scale cloud.
							if (Constants.EFFECT_LEVEL >= 3)
								effects.Set(new Cloud(worldPosition, muzzleDirection * 2f, Constants.COLORS.EFFECT_SMOKE, 1f, 0.5f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, muzzleDirection * 2f, Constants.COLORS.EFFECT_SMOKE, 1.25f, 0.5f) { CategoryLayer = (byte) 4 },
											new MuzzleFlashDynamic((Player) args[0], (string) args[1]));
							else
								effects.Set(new Cloud(worldPosition, muzzleDirection * 2f, Constants.COLORS.EFFECT_SMOKE, 1.25f, 0.5f) { CategoryLayer = (byte) 4 },
											new MuzzleFlashDynamic((Player) args[0], (string) args[1]));
						}
						break;
					// Produces no effect objects: it looks up the player by the int id in args[0]
					// and, if found, triggers the out-of-ammo recoil on that player directly, then
					// returns the empty array.
					case "OOAC":
						Player player = gameWorld.GetPlayer((int) args[0]);
						if (player != null)
							player.ShowRangedWeaponOutOfAmmoRecoil();
						break;
					// Two smoke clouds with zero velocity, the second 4 units further along Y and
					// at 0.75 scale.
					case "GR_D":
						effects.Set(new Cloud(worldPosition, Vector2.Zero, Constants.COLORS.EFFECT_SMOKE, 1f),
									new Cloud(new Vector2(worldPosition.X, worldPosition.Y + 4f), Vector2.Zero, Constants.COLORS.EFFECT_SMOKE, 0.75f));
						break;
					case "GLM":
						effects.Set(new AnimatedEffect("Gleam", worldPosition, Color.White, 1f, 0f));
						break;
					// args[0] is a weapon id as text, optionally ending in "_ammo". For "12_ammo"
					// the suffix is cut, leaving "12" with isAmmo true; for "12" isAmmo stays
					// false.
					case "PWT":
						string itemIdString = (string) args[0];
						bool isAmmo = false;
						if (itemIdString.EndsWith("_ammo")) {
							isAmmo = true;
							// Removes exactly the suffix length from the end, so only the trailing
							// "_ammo" is dropped and the rest of the string is left for parsing.
							itemIdString = itemIdString.Remove(itemIdString.Length - "_ammo".Length, "_ammo".Length);
						}

						short itemId = -1;
						// Any text that does not parse as a short, such as a name or a value
						// outside the short range, ends the call with the empty array rather than
						// an error.
						if (!short.TryParse(itemIdString, out itemId))
							return effects.Get();

						// An id that parses but is not in WeaponDatabase also yields the empty
						// array.
						WeaponItem item = WeaponDatabase.GetWeapon(itemId);

						if (item == null)
							return effects.Get();

						// The pickup text is placed 30 units along positive Y from the given
						// position.
						effects.Set(new PickupText(item, isAmmo, worldPosition + new Vector2(0f, 30f)));
						break;
					// Shows arbitrary text from args[0]; a null or empty string gives no effect,
					// and a non-string args[0] throws and is caught.
					case "CFTXT":
						string text = (string) args[0];
						if (!string.IsNullOrEmpty(text))
							effects.Set(new PickupText(text, worldPosition));
						break;
					// Level 3 gives five smoke clouds, five sparks, the Explosion and five white
					// chunks; every other level gives three clouds, three sparks, the Explosion
					// and three chunks.
					case "EXP":
						switch (Constants.EFFECT_LEVEL) {
							case 3:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Explosion(worldPosition),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f),
											new Chunk(worldPosition, Color.White, 1f));
								break;
							default:
								effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f, 0.25f) { CategoryLayer = (byte) 4 },
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Spark(worldPosition, EffectHandler.GetRandomAngle(), 0.4f),
											new Explosion(worldPosition),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 2f),
											new Chunk(worldPosition, Color.White, 1f));
								break;
						}
						break;
					// A randomly numbered electric animation at scale 1.5 with no level variation.
					case "Electric":
						effects.Set(new AnimatedEffect(EffectHandler.GetRandomId("electric", 1, 3), worldPosition, Color.White, 1.5f, 0f));
						break;
					case "STM":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Color.White, 1.5f, 0.33f));
						break;
					case "WS":
						effects.Set(new AnimatedEffect("WaterSplash1", worldPosition, Color.White, 1f, 0f));
						break;
					case "ACS":
						effects.Set(new AnimatedEffect("AcidSplash1", worldPosition, Color.White, 1f, 0f));
						break;
					case "TR_D":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 1f) { CategoryLayer = (byte) 4 });
						break;
					case "TR_S":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 });
						break;
					case "TR_B":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_BLOOD, 0.5f, 0.75f, 0f, 2f) { CategoryLayer = (byte) 4 });
						break;
					// args[0] and args[1] must be boxed floats giving the bullet's force X and Y;
					// other boxed types fail the unbox and are caught.
					case "BST_S":
						Vector2 bulletForce = new Vector2((float) args[0], (float) args[1]);
						// The trace is rotated by the negated atan2 of the force. For a force of
						// (1, 0) the rotation is 0; for (0, 1) atan2 is π/2 and the rotation
						// becomes −π/2.
						effects.Set(new AnimatedEffect("BulletTraceSlomo1", worldPosition, new Color(0.65f, 0.65f, 0.65f), 1f, -(float) Math.Atan2((double) bulletForce.Y, (double) bulletForce.X)));
						break;
					// A fire piece offset by up to 2 units from the point, plus one smoke cloud.
					case "TR_F":
						effects.Set(new Fire(GetRandomPosition(worldPosition, 2f), 1f),
									new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 });
						break;
					// args[0] and args[1] are floats forming a second world position; the effect
					// is built from the given point and that second point.
					case "FNFTST":
						float node1WorldPosX = (float) args[0];
						float node1WorldPosY = (float) args[1];
						effects.Set(new FireNodeFlamethrowerStart(worldPosition, new Vector2(node1WorldPosX, node1WorldPosY)));
						break;
					// One full-size fire at the point and five 0.75 fires each offset by a random
					// amount between −6 and 6 in X and −3 and 3 in Y, plus three smoke clouds.
					case "PLRB":
						effects.Set(new Fire(worldPosition, 1f),
									new Fire(worldPosition + new Vector2(Constants.RANDOM.NextFloat(-6, 6), Constants.RANDOM.NextFloat(-3, 3)), 0.75f),
									new Fire(worldPosition + new Vector2(Constants.RANDOM.NextFloat(-6, 6), Constants.RANDOM.NextFloat(-3, 3)), 0.75f),
									new Fire(worldPosition + new Vector2(Constants.RANDOM.NextFloat(-6, 6), Constants.RANDOM.NextFloat(-3, 3)), 0.75f),
									new Fire(worldPosition + new Vector2(Constants.RANDOM.NextFloat(-6, 6), Constants.RANDOM.NextFloat(-3, 3)), 0.75f),
									new Fire(worldPosition + new Vector2(Constants.RANDOM.NextFloat(-6, 6), Constants.RANDOM.NextFloat(-3, 3)), 0.75f),
									new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 },
									new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 },
									new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 });
						break;
					// Fire is offset up to 4 units and joined by two smoke clouds, independent of
					// EFFECT_LEVEL.
					case "FIRE":
						effects.Set(new Fire(GetRandomPosition(worldPosition, 4f), 1f),
									new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 },
									new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 });
						break;
					// Above level 1 a smoke cloud is added to the 0.8-scale fire; at level 1 or
					// below only the fire is built.
					case "FNDTRA":
						if (Constants.EFFECT_LEVEL > 1)
							effects.Set(new Fire(GetRandomPosition(worldPosition, 2f), 0.8f),
										new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 });
						else
							effects.Set(new Fire(GetRandomPosition(worldPosition, 2f), 0.8f));
						break;
					case "FNDTRG":

						// These two values must be boxed floats or the unbox throws and the whole
						// effect is logged as failed, even though the fire and cloud below do not
						// use them.
						float effectDensityX = (float) args[0];
						float effectDensityY = (float) args[1];

						if (Constants.EFFECT_LEVEL > 1)
							effects.Set(new Fire(GetRandomPosition(worldPosition, 4f), 1f),
										new Cloud(worldPosition, GetRandomAngle(), Constants.COLORS.EFFECT_SMOKE, 1f) { CategoryLayer = (byte) 4 });
						else
							effects.Set(new Fire(GetRandomPosition(worldPosition, 4f), 1f));
						break;
					// Attaches a FireListener to the world object whose int id is args[0]; if no
					// object has that id the empty array is returned.
					case "FLST":
						ObjectData objectData = null;
						int fireListenerObjectID = (int) args[0];
						objectData = gameWorld.GetObjectDataByID(fireListenerObjectID);
						if (objectData == null)
							return effects.Get();
						effects.Set(new FireListener(objectData));
						break;
					// args[0] is an int fire node id; the node must currently be in
					// FireGrid.ActiveFireNodes, otherwise the empty array is returned and no
					// spawner is made.
					case "FND":
						int effectFireNodeSpawnerNodeID = (int) args[0];
						FireNode fireNode = null;
						// ContainsKey is checked first so a missing id leaves fireNode null
						// instead of making the indexer throw.
						if (gameWorld.FireGrid.ActiveFireNodes.ContainsKey(effectFireNodeSpawnerNodeID))
							fireNode = gameWorld.FireGrid.ActiveFireNodes[effectFireNodeSpawnerNodeID];
						if (fireNode == null)
							return effects.Get();
						effects.Set(new FireNodeSpawner(fireNode, gameWorld));
						break;
					// Builds a FireBig bound to the player with the int id in args[0]; if that
					// player is not found, nothing is built.
					case "FBG":
						int effectFireBigPlayerID = (int) args[0];
						Player burningPlayer = gameWorld.GetPlayer(effectFireBigPlayerID);
						if (burningPlayer == null)
							return effects.Get();
						effects.Set(new FireBig(burningPlayer));
						break;
					// args are an int object id, the id of the effect to spawn repeatedly as a
					// string, and a float interval, in that order and with exactly those boxed
					// types.
					case "TR_SPR":
						ObjectData traceSpawnerObjectData = null;
						int traceSpawnerObjectId = (int) args[0];
						string traceSpawnerEffectToSpawn = (string) args[1];
						float traceSpawnerEffectInterval = (float) args[2];
						traceSpawnerObjectData = gameWorld.GetObjectDataByID(traceSpawnerObjectId);
						if (traceSpawnerObjectData == null)
							return effects.Get();
						// Any existing spawner bound to the same object data and spawning the same
						// effect id is marked Finished before the new one is added. Spawners on
						// the same object with a different effect id are left running.
						if (gameWorld.GameEffects.ExistingTraceSpawners.Count > 0) {
							foreach (TraceSpawner existingTraceSpawner in gameWorld.GameEffects.ExistingTraceSpawners) {
								if (existingTraceSpawner.BoundObjectData == traceSpawnerObjectData && existingTraceSpawner.EffectToSpawn == traceSpawnerEffectToSpawn)
									existingTraceSpawner.Finished = true;
							}
						}
						// The new spawner is returned like any other effect, so it reaches
						// GameEffects through the caller.
						effects.Set(new TraceSpawner(traceSpawnerObjectData, traceSpawnerEffectToSpawn, traceSpawnerEffectInterval));
						break;
					// Produces no effect objects: it shakes the camera at the point with two float
					// args and a bool arg and returns the empty array.
					case "CAM_S":
						Camera.ScreenShake(worldPosition, (float) args[0], (float) args[1], (bool) args[2]);
						break;
					// The impact cases, unlike bullet hits, have no level switch: one dust cloud
					// at 0.75 scale, and for paper one PaperEffect at the exact point.
					case "ImpactDefault":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 0.75f));
						break;
					case "ImpactPaper":
						effects.Set(new Cloud(worldPosition, EffectHandler.GetRandomAngle(), Constants.COLORS.EFFECT_DUST, 0.75f),
									new PaperEffect(worldPosition));
						break;
					// These three ids each map to a single AnimatedEffect with a fixed sprite
					// name, white tint, scale 1 and no rotation.
					case "BulletHit":
						effects.Set(new AnimatedEffect("impact", worldPosition, Color.White, 1f, 0f));
						break;
					case "Smack":
						effects.Set(new AnimatedEffect("smack", worldPosition, Color.White, 1f, 0f));
						break;
					case "Block":
						effects.Set(new AnimatedEffect("block", worldPosition, Color.White, 1f, 0f));
						break;
					// An unknown id is reported as a warning and still returns normally with the
					// empty array, so callers cannot tell it apart from a successful id that built
					// nothing.
					default:
						ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Can't find effect '" + effectId + "'");
						break;
				}
			}
			catch {
				// Reached for any exception in the switch; the message names only the id, and the
				// method then returns whatever the collection held, which is the empty array
				// unless Set had already run.
				ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to create effect '" + effectId + "'");
			}

			// Returns the single array set by the chosen case; nothing in this method copies or
			// merges arrays.
			return effects.Get();
		}

		/// <summary>
		/// Picks a point up to maxRadius away from worldPosition. The angle spans 0 to π only, so
		/// the sine and therefore the Y offset is never negative; for angle π/2 and a radius draw
		/// of 10 the result is worldPosition plus (0, 10).
		/// </summary>
		public static Vector2 GetRandomPosition(Vector2 worldPosition, float maxRadius) {
			double angle = Constants.RANDOM.NextDouble() * 3.1415926535897931d;
			return worldPosition + new Vector2((float) Math.Cos(angle), (float) Math.Sin(angle)) * Constants.RANDOM.NextFloat(0f, maxRadius);
		}

		/// <summary>
		/// Returns a unit vector whose angle is a random value between min and max measured in
		/// multiples of π; min 0 and max 0.5 give directions between 0 and π/2 radians.
		/// </summary>
		public static Vector2 GetRandomAngle(float min, float max)
		{
			float angle = (Constants.RANDOM.NextFloat(min, max)) * 3.1415927f;
			return new Vector2((float)Math.Cos((double)angle), (float)Math.Sin((double)angle));
		}

		/// <summary>
		/// Returns a unit vector in a uniformly random direction over the full circle; most effects
		/// above use it as their initial direction.
		/// </summary>
		public static Vector2 GetRandomAngle()
		{
			double angle = Constants.RANDOM.NextDouble() * 3.1415926535897931d * 2.0;
			return new Vector2((float) Math.Cos(angle), (float) Math.Sin(angle));
		}

		/// <summary>
		/// Combines a random full-circle direction with a random length between min and max. With
		/// min 1, max 3 and a NextDouble draw of 0.5, the speed is 1 + 0.5 × 2 = 2 and the vector
		/// has length 2.
		/// </summary>
		public static Vector2 GetRandomSpeed(double min, double max)
		{
			double angle = Constants.RANDOM.NextDouble() * 3.14159265358979 * 2.0;
			double speed = min + Constants.RANDOM.NextDouble() * (max - min);
			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (float)speed;
		}

		/// <summary>
		/// Appends the number drawn by Constants.RANDOM.Next(min, max) to the name, so a draw of 1
		/// with name "Sparks" gives "Sparks1"; the result must match an animation name for
		/// AnimatedEffect to use it.
		/// </summary>
		public static string GetRandomId(string name, int min, int max) {
			return name + Constants.RANDOM.Next(min, max);
		}

		/// <summary>
		/// A struct holding one array. Being a local value in CreateEffect, it is never shared
		/// between calls.
		/// </summary>
		private struct EffectCollection {
			private BaseEffect[] m_effects;

			/// <summary>
			/// Only ever called with 0 here, which gives the empty result returned whenever no case
			/// calls Set.
			/// </summary>
			public EffectCollection(int initialCapacity) {
				m_effects = new BaseEffect[initialCapacity];
			}

			/// <summary>
			/// Replaces, not appends: the params array passed in becomes the stored array, so
			/// calling Set twice would keep only the second set of effects.
			/// </summary>
			public void Set(params BaseEffect[] effects) {
				m_effects = effects;
			}

			/// <summary>
			/// Returns the stored array itself, either the zero-length one from the constructor or
			/// the one last passed to Set.
			/// </summary>
			public BaseEffect[] Get() {
				return m_effects;
			}
		}
	}
}
