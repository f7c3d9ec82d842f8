/*
 * Casts rays outward from a blast point through the Box2D world to find walls, damage or ignite
 * what they hit, and build an ExplosionData outline; it also draws the in-game overlays: round
 * timer, iris transition, startup sequence, blinking death text and game-over screens.
 * TriggerExplosionInner and TriggerFireplosion share one pipeline: query fixtures in a square
 * around the blast, ray-cast each blocking fixture, walk each ray's sorted hits, thin and nudge
 * the resulting end points, then link them into a closed ring passed to ExplosionData. Objects
 * registered during the query but never reached directly by a ray are handed to ExplosionData
 * afterwards. LoadGUI must run before UpdateGUI or DrawGUI, since both dereference the elements it
 * creates. Blink timers, the transition radius and the timer tick pitch are fields that persist
 * from one frame to the next.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Materials;
using SFD.States;
using SFD.Tiles;
using SFD.Weapons;
using System;
using System.Collections.Generic;

namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Runs one explosion. Damage comes from two sources: objects reached by a ray get a direct
        /// Explosion hit, and all other registered objects are passed to
        /// ExplosionData.AffectObject.
        /// </summary>
        private void TriggerExplosionInner(Vector2 worldPosition, float worldRadius, float explosionDamage, bool serverOnly)
        {
            // Sound and effects play on any world that is not the server, and also on the server
            // whenever serverOnly is true.
            if (this.GameOwner != GameOwnerEnum.Server || serverOnly)
            {
                SoundHandler.PlaySound("Explosion", worldPosition, this);
                EffectHandler.PlayEffect("EXP", worldPosition, this);
                EffectHandler.PlayEffect("CAM_S", worldPosition, this, new object[] { 8f, 250f, false });
            }

            Vector2 worldExpPosBox2d = Converter.ConvertWorldToBox2D(worldPosition);
            // All geometry below is in Box2D units. The query box is a square with the radius as
            // half its side, grown by 0.02 so fixtures that only touch its edge are still
            // reported.
            float worldRadiusBox2d = Converter.ConvertWorldToBox2D(worldRadius );
            Vector2 explosionSizeBox2d = new Vector2(worldRadiusBox2d, worldRadiusBox2d);
            AABB explosionBoundingBox = new AABB();
            explosionBoundingBox.lowerBound = worldExpPosBox2d - explosionSizeBox2d;
            explosionBoundingBox.upperBound = worldExpPosBox2d + explosionSizeBox2d;
            explosionBoundingBox.Grow(0.02f);
            List<ExplosionData.ExplosionLine> results = new List<ExplosionData.ExplosionLine>();
            List<ExplosionData.ExplosionLineBuilder> inputs = new List<ExplosionData.ExplosionLineBuilder>(36);
            // 36 rays spaced 10 degrees apart, offset by half a step, so the first ray is at 5
            // degrees and the last at 355. No ray lies exactly on the horizontal or vertical axis.
            for (int i = 0; i < 36; i++)
            {
                float angle = MathHelper.TwoPi / 36 * i + MathHelper.TwoPi / 36 / 2;
                Vector2 v = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                RayCastInput rayCastInput = new RayCastInput();
                rayCastInput.p1 = worldExpPosBox2d;
                rayCastInput.maxFraction = 1f;
                // The ray ends at the full radius with maxFraction 1, so each hit fraction runs
                // from 0 at the centre to 1 at the rim.
                rayCastInput.p2 = worldExpPosBox2d + v * worldRadiusBox2d;
                ExplosionData.ExplosionLineBuilder input = new ExplosionData.ExplosionLineBuilder(v, rayCastInput);
                inputs.Add(input);
            }

            // Objects that may be damaged. An object with several fixtures appears only once.
            HashSet<ObjectData> objectDataToDamage = new HashSet<ObjectData>();

            // Box2D calls this for every fixture whose bounds overlap the box; returning true
            // keeps the query going.
            this.GetActiveWorld.QueryAABB(delegate(Fixture fixture)
            {
                if (fixture != null && fixture.GetUserData() != null)
                {
                    bool registerCast = false;
                    ObjectData objectData = ObjectData.Read(fixture);
                    Material material = objectData.Tile.GetTileFixtureMaterial(fixture);
                    // Only fixtures whose material blocks explosions are tested against the rays.
                    // A blocking fixture of an object already being terminated is neither ray-cast
                    // nor registered by this fixture.
                    if (material != null && material.BlockExplosions)
                    {
                        if (!objectData.TerminationInitiated)
                        {
                            registerCast = true;
                            for (int i = 0; i < inputs.Count; i++)
                            {
                                ExplosionData.ExplosionLineBuilder input = inputs[i];
                                RayCastOutput rayCastOutput;
                                if (fixture.RayCast(out rayCastOutput, ref input.RayCastInput))
                                {
                                    input.HitResults.Add(new Tuple<float, Fixture, ObjectData>(rayCastOutput.fraction, fixture, objectData));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fixtures that do not block are registered for damage but never stop a
                        // ray.
                        registerCast = true;
                    }

                    if (registerCast && !objectDataToDamage.Contains(objectData))
                    {
                        objectDataToDamage.Add(objectData);
                    }
                }
                return true;
            }, ref explosionBoundingBox);


            // The walk below takes the first usable hit in list order as the ray's stopping point,
            // so every hit list is sorted first.
            foreach (ExplosionData.ExplosionLineBuilder input in inputs)
            {
                input.SortHits();
            }

            foreach (ExplosionData.ExplosionLineBuilder input in inputs)
            {
                // Fraction 1 means the ray reaches the full radius unless a surviving hit stops
                // it.
                float fraction = 1f;
                for (int i = 0; i < input.HitResults.Count; i++)
                {
                    ObjectData hitObjectData = input.HitResults[i].Item3;
                    if (!hitObjectData.TerminationInitiated)
                    {
                        // Removing the object here means only the first ray that reaches it
                        // delivers a direct hit. It is also no longer in the set used by the
                        // AffectObject pass below, so it is not hit twice.
                        if (objectDataToDamage.Contains(hitObjectData))
                        {
                            objectDataToDamage.Remove(hitObjectData);
                            if (hitObjectData.DoExplosionHit)
                            {
                                // Damage scales with how far along the ray the hit is. The
                                // Explosion carries the ray direction, hit point, fixture, that
                                // scale and the world-space origin.
                                float damagePercent = ExplosionData.CalcExplosionImpactPercentage(input.HitResults[i].Item1);
                                
                                Explosion explosion = new Explosion(input.Direction, input.RayCastInput.GetHitPosition(input.HitResults[i].Item1), input.HitResults[i].Item2, damagePercent, Converter.ConvertBox2DToWorld(input.RayCastInput.p1), worldRadius, explosionDamage);
                                ExplosionBeforeHitEventArgs e1 = new ExplosionBeforeHitEventArgs();
                                // A before-hit handler can set Cancel to skip the ExplosionHit
                                // call. The ray's stopping logic below still runs either way.
                                hitObjectData.BeforeExplosionHit(explosion, e1);
                                    
                                if (!e1.Cancel)
                                {
                                    ExplosionHitEventArgs e2 = new ExplosionHitEventArgs();
                                    hitObjectData.ExplosionHit(explosion, e2);
                                }
                            }
                        }

                        // Checked again after the hit: if the hit began terminating the object,
                        // the ray passes through it and goes on to the next hit. Otherwise the ray
                        // ends here.
                        if (!hitObjectData.TerminationInitiated)
                        {
                            fraction = input.HitResults[i].Item1;
                            break;
                        }
                    }
                }
                // One line per ray, in the same order as the rays, from the centre to the stopping
                // point, keeping the fraction it ended at.
                results.Add(new ExplosionData.ExplosionLine(input.RayCastInput.p1, input.RayCastInput.GetHitPosition(fraction), fraction));
            }

            if (true)
            {
                Vector2 v = Vector2.Zero;
                ExplosionData.ExplosionLine currentLine = null;
                ExplosionData.ExplosionLine nextLine = null;
                ExplosionData.ExplosionLine earlierLine = null;

                // Thins the outline by walking the lines backwards with a window of three end
                // points. v points from the current end to the next end, and v2 points from the
                // current end to the one after it.
                for (int i = results.Count - 1; i >= 0; i--)
                {
                    if (currentLine == null)
                    {
                        currentLine = results[i];
                    }
                    else if (nextLine == null)
                    {
                        nextLine = results[i];
                        v = nextLine.RayCastInput.p2 - currentLine.RayCastInput.p2;
                        if (MathUtils.IsValid(v))
                        {
                            v.Normalize();
                        }
                    }
                    else
                    {
                        earlierLine = results[i];
                        Vector2 v2 = earlierLine.RayCastInput.p2 - currentLine.RayCastInput.p2;
                        if (MathUtils.IsValid(v2))
                        {
                            v2.Normalize();
                        }

                        // Only triples that are all open (fraction about 1) or all blocked may
                        // merge. Points where an open arc meets a wall are therefore always kept.
                        bool remove = (earlierLine.OriginalFraction >= 0.999999f && nextLine.OriginalFraction >= 0.999999f && currentLine.OriginalFraction >= 0.999999f) ||
                            (earlierLine.OriginalFraction < 0.999999f && nextLine.OriginalFraction < 0.999999f && currentLine.OriginalFraction < 0.999999f);

                        if (remove)
                        {
                            // The dot product of the two unit vectors is the cosine of the angle
                            // between them. 0.996 allows about 5.1 degrees of bend on open arcs,
                            // and 0.999 allows about 2.6 degrees along walls. When the middle
                            // point is this close to the line, it is dropped.
                            if (Vector2.Dot(v, v2) > (earlierLine.OriginalFraction >= 0.999999f ? 0.996f : 0.999f))
                            {
                                // Index i holds earlierLine and i + 1 holds nextLine, the middle
                                // point. After removal, earlierLine becomes the new middle and
                                // currentLine stays as the anchor.
                                results.RemoveAt(i + 1);
                                nextLine = earlierLine;
                                earlierLine = null;
                                continue;
                            }
                        }

                        // No merge: the window slides back by one line and v is recomputed for the
                        // new pair.
                        currentLine = nextLine;
                        nextLine = earlierLine;

                        v = nextLine.RayCastInput.p2 - currentLine.RayCastInput.p2;
                        if (MathUtils.IsValid(v))
                        {
                            v.Normalize();
                        }

                        earlierLine = null;
                    }
                }

                // Squared lengths are taken before any line is rotated, so each comparison below
                // uses lengths from before this pass.
                float[] resultDistancesSquared = new float[results.Count];
                for (int i = 0; i < results.Count; i++)
                {
                    resultDistancesSquared[i] = (results[i].RayCastInput.p2 - results[i].RayCastInput.p1).LengthSquared();
                }

                // Neighbours wrap around, so index 0 compares with the last line. A line longer
                // than at least one neighbour is rotated 0.06 rad about its start when the two
                // length gaps differ by more than 0.13. Example: lengths 1, 4, 3.9 give gaps 3 and
                // 0.1; 2.9 > 0.13 and 0.1 < 3, so the rotation is -0.06.
                for (int i = 0; i < results.Count; i++)
                {
                    float value = resultDistancesSquared[i];
                    float previousOne = resultDistancesSquared[i == 0 ? results.Count - 1 : i - 1];
                    float nextOne = resultDistancesSquared[i == results.Count - 1 ? 0 : i + 1];

                    if (value > previousOne || value > nextOne)
                    {
                        float differenceToNext = value - nextOne;
                        float differenceToPrevious = value - previousOne;
                        if (Math.Abs(Math.Abs(differenceToNext) - Math.Abs(differenceToPrevious)) > 0.13f)
                        {
                            Vector2 targetVector = results[i].RayCastInput.p2;
                            targetVector -= results[i].RayCastInput.p1;
                            SFDMath.RotatePosition(ref targetVector, differenceToNext < differenceToPrevious ? -0.06f : 0.06f, out targetVector);
                            RayCastInput newInput = results[i].RayCastInput;
                            newInput.p2 = targetVector + results[i].RayCastInput.p1;
                            results[i].RayCastInput = newInput;
                        }
                    }
                }

                // The same 0.1 buffer goes to each line's Fill and is added to the radius given to
                // ExplosionData, so both use one value.
                float averageExplosionSizeBufferWalls = 0.1f;

                foreach (ExplosionData.ExplosionLine result in results)
                {
                    result.Fill(averageExplosionSizeBufferWalls);
                }

                ExplosionData.ExplosionLine dataStart = null; 
                ExplosionData.ExplosionLine dataEnd = null;

                RayCastInput input2 = new RayCastInput();

                // Sorting by Angle makes list neighbours adjacent around the circle before they
                // are linked.
                results.Sort(delegate(ExplosionData.ExplosionLine e1, ExplosionData.ExplosionLine e2)
                {
                    return e1.Angle.CompareTo(e2.Angle);
                });

                // Each line gets a segment from its end point to the next line's end point, with
                // the last wrapping to the first, closing the outline into a ring.
                for (int i = 0; i < results.Count; i++)
                {
                    dataStart = results[i];
                    dataEnd = results[i == results.Count - 1 ? 0 : i + 1];
                    input2.p1 = dataStart.RayCastInput.p2;
                    input2.p2 = dataEnd.RayCastInput.p2;
                    input2.maxFraction = 1f;
                    dataStart.RayCastInputToNext = input2;
                }
                dataStart = null;
                dataEnd = null;

                //Kill everything inside!
                ExplosionData explosionData = new ExplosionData(results, worldExpPosBox2d, worldRadiusBox2d + averageExplosionSizeBufferWalls, explosionDamage);
                // Stored in m_recentExplosions after it is built.
                this.m_recentExplosions.Add(explosionData);

                int killedPlayers = 0;
                // Only objects not already hit directly by a ray remain in this set.
                foreach (ObjectData objectData in objectDataToDamage)
                {
                    // Whether the player is alive is read before AffectObject, so the count
                    // reflects the player's state before this explosion touched them.
                    bool isLivingPlayer = false;
                    if (objectData.Type == Tile.TYPE.Player)
                    {
                        isLivingPlayer = !((Player)objectData.InternalData).IsDead;
                    }

                    if (explosionData.AffectObject(objectData))
                    {
                        if (objectData.Type == Tile.TYPE.Player)
                        {
                            if (isLivingPlayer)
                            {
                                killedPlayers++;
                            }
                        }
                    }
                }
                // When two or more living players are affected in one blast, slow motion is added
                // on any world that is not a client.
                if (GameOwner != GameOwnerEnum.Client && killedPlayers >= 2)
                {
                    this.SlowmotionHandler.AddSlowmotion(new Slowmotion(100, 2000, 200, 0.2f, 0));
                }

                // The builders and set are local, so clearing them only empties the lists this
                // call built.
                foreach (ExplosionData.ExplosionLineBuilder input in inputs)
                {
                    input.HitResults.Clear();
                }
                inputs.Clear();
                inputs = null;

                objectDataToDamage.Clear();
                objectDataToDamage = null;
            }
        }

        /// <summary>
        /// Fire version of the explosion pipeline. It ignites objects through SetMaxFire and
        /// AffectObjectFire, deals zero damage, is not added to m_recentExplosions and never
        /// triggers slow motion.
        /// </summary>
        public void TriggerFireplosion(Vector2 worldPosition, float worldRadius)
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("Flamethrower", worldPosition, this);
            }

            // Clients only play the sound. Ray casting and ignition run only where the world is
            // not a client.
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                return;
            }

            // Declared outside the callback because the query delegate writes each fixture's
            // filter into it.
            Filter filter;

            Vector2 worldExpPosBox2d = Converter.ConvertWorldToBox2D(worldPosition);
            float worldRadiusBox2d = Converter.ConvertWorldToBox2D(worldRadius);
            Vector2 explosionSizeBox2d = new Vector2(worldRadiusBox2d, worldRadiusBox2d);
            AABB explosionBoundingBox = new AABB();
            explosionBoundingBox.lowerBound = worldExpPosBox2d - explosionSizeBox2d;
            explosionBoundingBox.upperBound = worldExpPosBox2d + explosionSizeBox2d;
            explosionBoundingBox.Grow(0.02f);
            List<ExplosionData.ExplosionLine> results = new List<ExplosionData.ExplosionLine>();
            List<ExplosionData.ExplosionLineBuilder> inputs = new List<ExplosionData.ExplosionLineBuilder>(20);
            // 20 rays 0.31415927 rad apart, starting half a step in at 0.15707964. The full set
            // spans 20 × 0.314 ≈ 6.283 rad, one full turn.
            for (int i = 0; i < 20; i++)
            {
                float angle = 0.31415927f * (float)i + 0.15707964f;
                Vector2 v = new Vector2((float)Math.Cos((double)angle), (float)Math.Sin((double)angle));
                RayCastInput rayCastInput = new RayCastInput();
                rayCastInput.p1 = worldExpPosBox2d;
                rayCastInput.maxFraction = 1f;
                rayCastInput.p2 = worldExpPosBox2d + v * worldRadiusBox2d;
                ExplosionData.ExplosionLineBuilder input = new ExplosionData.ExplosionLineBuilder(v, rayCastInput);
                inputs.Add(input);
            }
            HashSet<ObjectData> objectDataToDamage = new HashSet<ObjectData>();
            this.GetActiveWorld.QueryAABB(delegate(Fixture fixture)
            {
                // Cloud fixtures are skipped completely, so they neither block fire nor catch it.
                if (fixture != null && fixture.GetUserData() != null && !fixture.IsCloud())
                {
                    fixture.GetFilterData(out filter);
                    ObjectData objectData = ObjectData.Read(fixture);

                    // Two separate rules apply. The fixture filter's blockFire decides whether
                    // rays stop at the fixture. A tile material with a fire modifier above zero
                    // decides whether the object is registered for ignition.
                    bool doesBlockFire = objectData.Tile.Material.Resistance.Fire.Modifier > 0;

                    if (filter.blockFire && !objectData.TerminationInitiated)
                    {
                        for (int i = 0; i < inputs.Count; i++)
                        {
                            ExplosionData.ExplosionLineBuilder input = inputs[i];
                            RayCastOutput rayCastOutput;
                            if (fixture.RayCast(out rayCastOutput, ref input.RayCastInput))
                            {
                                input.HitResults.Add(new Tuple<float, Fixture, ObjectData>(rayCastOutput.fraction, fixture, objectData));
                            }
                        }
                    }

                    if (doesBlockFire && !objectDataToDamage.Contains(objectData))
                    {
                        objectDataToDamage.Add(objectData);
                    }
                }
                return true;
            }, ref explosionBoundingBox);
            foreach (ExplosionData.ExplosionLineBuilder input in inputs)
            {
                input.SortHits();
            }
            foreach (ExplosionData.ExplosionLineBuilder input in inputs)
            {
                float fraction = 1f;
                for (int i = 0; i < input.HitResults.Count; i++)
                {
                    ObjectData hitObjectData = input.HitResults[i].Item3;
                    // Same walk as the explosion. The first ray to reach a registered object
                    // ignites it and removes it from the set, and the ray stops there unless the
                    // object is now terminating.
                    if (!hitObjectData.TerminationInitiated)
                    {
                        if (objectDataToDamage.Contains(hitObjectData))
                        {
                            objectDataToDamage.Remove(hitObjectData);
                            hitObjectData.SetMaxFire();
                        }

                        if (!hitObjectData.TerminationInitiated)
                        {
                            fraction = input.HitResults[i].Item1;
                            break;
                        }
                    }
                }
                results.Add(new ExplosionData.ExplosionLine(input.RayCastInput.p1, input.RayCastInput.GetHitPosition(fraction), fraction));
            }

            // Thinning, nudging, filling and ring-linking match TriggerExplosionInner step for
            // step. The 20 rays are 18 degrees apart, so fewer end points are available to merge.
            if (true)
            {
                Vector2 v = Vector2.Zero;
                ExplosionData.ExplosionLine currentLine = null;
                ExplosionData.ExplosionLine nextLine = null;
                ExplosionData.ExplosionLine earlierLine = null;
                for (int i = results.Count - 1; i >= 0; i--)
                {
                    if (currentLine == null)
                    {
                        currentLine = results[i];
                    }
                    else if (nextLine == null)
                    {
                        nextLine = results[i];
                        v = nextLine.RayCastInput.p2 - currentLine.RayCastInput.p2;
                        if (MathUtils.IsValid(v))
                        {
                            v.Normalize();
                        }
                    }
                    else
                    {
                        earlierLine = results[i];
                        Vector2 v2 = earlierLine.RayCastInput.p2 - currentLine.RayCastInput.p2;
                        if (MathUtils.IsValid(v2))
                        {
                            v2.Normalize();
                        }

                        bool remove = (earlierLine.OriginalFraction >= 0.999999f && nextLine.OriginalFraction >= 0.999999f && currentLine.OriginalFraction >= 0.999999f) ||
                            (earlierLine.OriginalFraction < 0.999999f && nextLine.OriginalFraction < 0.999999f && currentLine.OriginalFraction < 0.999999f);

                        if (remove)
                        {
                            if (Vector2.Dot(v, v2) > (earlierLine.OriginalFraction >= 0.999999f ? 0.996f : 0.999f))
                            {
                                results.RemoveAt(i + 1);
                                nextLine = earlierLine;
                                earlierLine = null;
                                continue;
                            }
                        }
                        currentLine = nextLine;
                        nextLine = earlierLine;

                        v = nextLine.RayCastInput.p2 - currentLine.RayCastInput.p2;
                        if (MathUtils.IsValid(v))
                        {
                            v.Normalize();
                        }

                        earlierLine = null;
                    }
                }

                float[] resultDistancesSquared = new float[results.Count];
                for (int i = 0; i < results.Count; i++)
                {
                    resultDistancesSquared[i] = (results[i].RayCastInput.p2 - results[i].RayCastInput.p1).LengthSquared();
                }

                for (int i = 0; i < results.Count; i++)
                {
                    float value = resultDistancesSquared[i];
                    float previousOne = resultDistancesSquared[i == 0 ? results.Count - 1 : i - 1];
                    float nextOne = resultDistancesSquared[i == results.Count - 1 ? 0 : i + 1];
                    if (value > previousOne || value > nextOne)
                    {
                        float differenceToNext = value - nextOne;
                        float differenceToPrevious = value - previousOne;
                        if (Math.Abs(Math.Abs(differenceToNext) - Math.Abs(differenceToPrevious)) > 0.13f)
                        {
                            Vector2 targetVector = results[i].RayCastInput.p2;
                            targetVector -= results[i].RayCastInput.p1;
                            SFDMath.RotatePosition(ref targetVector, differenceToNext < differenceToPrevious ? -0.06f : 0.06f, out targetVector);
                            RayCastInput newInput = results[i].RayCastInput;
                            newInput.p2 = targetVector + results[i].RayCastInput.p1;
                            results[i].RayCastInput = newInput;
                        }
                    }
                }
                float averageExplosionSizeBufferWalls = 0.1f;
                for (int i = 0; i < results.Count; i++)
                {
                    results[i].Fill(averageExplosionSizeBufferWalls);
                }
                ExplosionData.ExplosionLine dataStart = null;
                ExplosionData.ExplosionLine dataEnd = null;
                RayCastInput input2 = new RayCastInput();
                results.Sort(delegate(ExplosionData.ExplosionLine e1, ExplosionData.ExplosionLine e2)
                {
                    return e1.Angle.CompareTo(e2.Angle);
                });
                for (int i = 0; i < results.Count; i++)
                {
                    dataStart = results[i];
                    dataEnd = results[i == results.Count - 1 ? 0 : i + 1];
                    input2.p1 = dataStart.RayCastInput.p2;
                    input2.p2 = dataEnd.RayCastInput.p2;
                    input2.maxFraction = 1f;
                    dataStart.RayCastInputToNext = input2;
                }
                dataStart = null;
                dataEnd = null;
                // Damage is 0; this ExplosionData is only used to ignite the objects no ray
                // reached directly.
                ExplosionData fireData = new ExplosionData(results, worldExpPosBox2d, worldRadiusBox2d + averageExplosionSizeBufferWalls, 0f);
                foreach (ObjectData objectToIgnite in objectDataToDamage)
                {
                    fireData.AffectObjectFire(objectToIgnite);
                }
                foreach (ExplosionData.ExplosionLineBuilder input in inputs)
                {
                    input.HitResults.Clear();
                }
                inputs.Clear();
                inputs = null;
                objectDataToDamage.Clear();
                objectDataToDamage = null;
            }
        }

        #region Public Methods

        public bool StartupSequenceEnabled
        {
            get { return this.m_startupSequenceEnabled; }
            set { this.m_startupSequenceEnabled = value; }
        }

        public bool DeathSequenceEnabled
        {
            get { return this.m_deathSequenceEnabled; }
            set { this.m_deathSequenceEnabled = value; }
        }

        /// <summary>
        /// Returns 2250 with the startup sequence and 1000 without. GetStartupSpawnFrenzyDelayTime
        /// returns this same value.
        /// </summary>
        public float GetStartupKeyInputDisabledTime()
        {
            if (!this.StartupSequenceEnabled)
            {
                return 1000;
            }
            return 2250;
        }

        /// <summary>
        /// Compared against ElapsedTotalTime in CalculateTransitionCicle to decide whether the
        /// local player flashes.
        /// </summary>
        public float GetStartupPlayerFlashTime()
        {
            if (!this.StartupSequenceEnabled)
            {
                return 1000;
            }
            return 2250;
        }

        public float GetStartupSpawnFrenzyDelayTime()
        {
            return this.GetStartupKeyInputDisabledTime();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// (Re)Initializes the GUI
        /// </summary>
        private void LoadGUI()
        {
            // Every GUI object is rebuilt, so calling this again discards any progress in the
            // startup, victory and vote displays.
            this.m_userGUIElements = new GUIElements(this.m_game);
            this.m_userGUIElements.Load(this.m_game);

            this.m_victoryText = new VictoryText(this.m_game);
            this.m_voteCounter = new VoteCounter(this.m_game);
            this.m_victoryText.Reset();
            this.m_voteCounter.Reset();

            this.m_startupText = new StartupSequence(m_game);

            // A non-zero starting radius makes DrawGUI grow the iris. A radius of 0 instead draws
            // a fully black screen.
            this.m_transitionRadius = 4f;
            this.m_transitionCircle = Textures.GetTexture("transition_circle");
            // The iris centre defaults to the screen centre until CalculateTransitionCicle moves
            // it onto the local player.
            this.m_transitionScreenCenter = new Point(GameSFD.WIDTH / 2, GameSFD.HEIGHT / 2);
            this.m_deathText = LanguageHelper.GetText("statusText.dead");
        }

        public void CalculateTransitionCicle()
        {
            // The camera area and conversion values must be prepared before ConvertWorldToScreen
            // is used below.
            this.CalculateCameraArea();
            Camera.PrepareConvertBox2DToScreenValues();

            Player player = this.MyLocalPlayerOne;
            // With no live local player, both the flash flag and the last iris centre stay as they
            // were.
            if (player != null && !player.IsDisposed)
            {
                player.Flash = this.ElapsedTotalTime < this.GetStartupPlayerFlashTime();

                Vector2 playerScreenPos = player.Position;
                Camera.ConvertWorldToScreen(ref playerScreenPos, out playerScreenPos);
                this.m_transitionScreenCenter = new Point((int)playerScreenPos.X, (int)playerScreenPos.Y);
            }
        }

        /// <summary>
        /// The getter drops a disposed player, so callers get null rather than a disposed instance.
        /// </summary>
        public Player MyLocalPlayerOne
        {
            get 
            {
                if (this.m_me != null && this.m_me.IsDisposed)
                {
                    this.m_me = null;
                }
                return this.m_me; 
            }
            internal set { this.m_me = value; }
        }

        /// <summary>
        /// The startup sequence stops updating once it reports IsDone.
        /// </summary>
        public void UpdateGUI(float ms)
        {
            this.m_userGUIElements.Update(ms, this.MyLocalPlayerOne);

            if (!this.m_startupText.IsDone)
            {
                this.m_startupText.Update(this);
            }
        }

        /// <summary>
        /// Draw the GUI graphics.
        /// </summary>
        public void DrawGUI(float ms)
        {
            // The timer is drawn first, so the transition's black bars are drawn over it.
            this.DrawPrimaryTimer(ms);

            if (this.m_showTransition)
            {
                this.CalculateTransitionCicle();

                // A radius of 0 while the transition is showing keeps the whole screen black.
                // Since the transition ends by setting the radius to 0, it must be set non-zero
                // again before the iris can reopen.
                if (this.m_transitionRadius == 0)
                {
                    this.m_spriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, 0, GameSFD.WIDTH, GameSFD.HEIGHT), Color.Black);
                }
                else
                {
                    // The radius grows by WIDTH/2000 per millisecond, so it reaches WIDTH after
                    // 2000 ms however long each frame is.
                    this.m_transitionRadius += ms * (GameSFD.WIDTHf / 2000f); //Ends up taking 2 seconds

                    //Middle circle
                    Rectangle dest = new Rectangle(m_transitionScreenCenter.X - (int)m_transitionRadius, m_transitionScreenCenter.Y - (int)m_transitionRadius, (int)m_transitionRadius * 2, (int)m_transitionRadius * 2);
                    this.m_spriteBatch.Draw(m_transitionCircle, dest, Color.White);

                    //Left
                    dest = new Rectangle(0, 0, m_transitionScreenCenter.X - (int)m_transitionRadius, GameSFD.HEIGHT);
                    // The circle texture covers only its square. The four black bars cover
                    // everything outside that square, and each bar is skipped once the square
                    // passes its screen edge and its size becomes zero or negative.
                    if (dest.Width > 0)
                    {
                        this.m_spriteBatch.Draw(Constants.WhitePixel, dest, Color.Black);
                    }

                    //Up
                    dest = new Rectangle(0, 0, GameSFD.WIDTH, m_transitionScreenCenter.Y - (int)m_transitionRadius);
                    if (dest.Height > 0)
                    {
                        this.m_spriteBatch.Draw(Constants.WhitePixel, dest, Color.Black);
                    }

                    //Right
                    dest = new Rectangle(m_transitionScreenCenter.X + (int)m_transitionRadius, 0, GameSFD.WIDTH - m_transitionScreenCenter.X - (int)m_transitionRadius, GameSFD.HEIGHT);
                    if (dest.Width > 0)
                    {
                        this.m_spriteBatch.Draw(Constants.WhitePixel, dest, Color.Black);
                    }

                    //Down bar
                    dest = new Rectangle(0, m_transitionScreenCenter.Y + (int)m_transitionRadius, GameSFD.WIDTH, GameSFD.HEIGHT - m_transitionScreenCenter.Y - (int)m_transitionRadius);
                    if (dest.Height > 0)
                    {
                        this.m_spriteBatch.Draw(Constants.WhitePixel, dest, Color.Black);
                    }

                    // The iris stops at the full screen width rather than half of it. The centre
                    // follows the player and may sit near an edge, and a radius of WIDTH reaches
                    // past either horizontal edge from any centre.
                    if (this.m_transitionRadius >= GameSFD.WIDTH)
                    {
                        this.m_showTransition = false;
                        this.m_transitionRadius = 0;
                    }
                }
            }

            //Check that the startup sequence has been completed.
            if (!this.m_startupText.IsDone)
            {
                //Continue with the startup sequence
                this.m_startupText.Draw(this.m_spriteBatch, ms);
            }

            //Check that the death text sequence is enabled.
            if (DeathSequenceEnabled)
            {
                //Check that the local player exists
                Player localPlayerOne = this.MyLocalPlayerOne;
                if (localPlayerOne != null && localPlayerOne.IsDead && !this.GameOverData.IsOver)
                {
                    //Update the death text blink effect timer.
                    if (this.m_deathTextBlinkTimer <= 0)
                    {
                        // Adding 125 instead of resetting to 125 carries any overshoot into the
                        // next interval, so the blink keeps a steady pace.
                        this.m_deathTextBlink = !this.m_deathTextBlink;
                        this.m_deathTextBlinkTimer += 125f;
                    }
                    this.m_deathTextBlinkTimer -= ms;

                    //Draw the death screen text.
                    if (!this.m_deathTextBlink && GameSFD.GUIMode != ShowGUIMode.HideAll && GameSFD.Saturation == 0)
                    {
                        Vector2 deathTextSize = Constants.MeasureString(Constants.Font1, this.m_deathText);
                        // Centred horizontally, five sixths of the way down the screen.
                        Vector2 deathTextPosition = new Vector2(GameSFD.WIDTH2f - deathTextSize.X * 0.5f, GameSFD.HEIGHT * 5f / 6f);
                        Color premultipliedCol = ColorCorrection.PremultipliedAlphaColor(Constants.COLORS.DEATH_TEXT, 1.0f);
                        Constants.DrawString(this.m_spriteBatch, Constants.Font1, this.m_deathText, deathTextPosition, premultipliedCol);
                    }
                }
            }

            if (this.GameOverData.IsOver)
            {
                this.m_voteCounter.Draw(this.m_spriteBatch, this.GameOverData.GameOverVotes, this.GameOverData.GameOverMaxVotes);
                this.m_nextTimeUpdate -= ms;
                // The countdown text is refreshed every 100 ms rather than every frame; the
                // victory text is still drawn every frame.
                if (this.m_nextTimeUpdate <= 0)
                {
                    this.m_victoryText.UpdateTimerText(this.GameOverData.GameOverTimeLeft);
                    this.m_nextTimeUpdate = 100f;
                }
                this.m_victoryText.Draw(this.m_spriteBatch, ms, this);
            }

            // Drawn last, after every other overlay in this method.
            this.m_userGUIElements.DrawNE(this.m_spriteBatch, this.MyLocalPlayerOne);
        }

        private void DrawPrimaryTimer(float ms)
        {
            GameTimer timer = this.PrimaryTimer;
            if (timer == null)
            {
                return;
            }

            // The timer is laid out around x = WIDTH/2 at y = 32, with the colon centred there.
            Vector2 textPosition = new Vector2(GameSFD.WIDTH * 0.5f, 32f);
            Color textColor = this.SuddenDeathActive ? Constants.COLORS.SUDDEN_DEATH : Color.White;

            TimeSpan timeSpan = timer.TimeRemaining;

            // TimeSpan.Minutes drops whole hours, so 1 h 05 min shows as 05.
            string minuteText = timeSpan.Minutes.ToString("00") + " ";
            float minuteTextWidth = Constants.MeasureString(Constants.Font1, minuteText).X;

            const string DOUBLE_STROKE_TEXT = ":";
            float doubleStrokeTextWidth = Constants.MeasureString(Constants.Font1, DOUBLE_STROKE_TEXT).X;

            string secondText = " " + timeSpan.Seconds.ToString("00");

            // The sudden-death label blinks every 125 ms only while more than 42 seconds remain.
            // Below that, the blink is forced off and the label is hidden.
            if (this.SuddenDeathActive && timeSpan.TotalSeconds > 42d)
            {
                //Update the timer blink effect timer.
                if (m_suddenDeathBlinkTimer <= 0)
                {
                    m_suddenDeathBlinkTimer += 125f;
                    m_suddenDeathBlink = !this.m_suddenDeathBlink;
                }
                m_suddenDeathBlinkTimer -= ms;
            }
            else
            {
                m_suddenDeathBlink = false;
            }

            // Under 10 seconds, a tick plays once per new Seconds value, each 0.1 higher in pitch.
            // Example: 9.4 s ticks for 9, then 8.9 s ticks for 8. Nothing in this method resets
            // the pitch.
            if (timeSpan.TotalSeconds < 10d && this.m_timerTickLastSecond != timeSpan.Seconds)
            {
                this.m_timerTickLastSecond = timeSpan.Seconds;
                SoundEffectSettings settings = new SoundEffectSettings();
                settings.Pitch = this.m_timerTickPitch;
                this.m_timerTickPitch += 0.1f;
                SoundHandler.PlaySoundEffect("TimerTick", settings);
            }

            // The minute text uses its full width as the origin so it ends at the centre, the
            // colon is centred on it, and the seconds start there. Example: 75 s draws "01 ", ":",
            // " 15".
            Constants.DrawString(this.m_spriteBatch, Constants.Font1, minuteText, textPosition, textColor, 0, new Vector2(minuteTextWidth, 0f));
            Constants.DrawString(this.m_spriteBatch, Constants.Font1, DOUBLE_STROKE_TEXT, textPosition, textColor, 0, new Vector2(doubleStrokeTextWidth * 0.5f, 0f));
            Constants.DrawString(this.m_spriteBatch, Constants.Font1, secondText, textPosition, textColor, 0, new Vector2(0f, 0f));

            if (this.m_suddenDeathBlink)
            {
                string suddenDeathText = LanguageHelper.GetText("menu.hostGame.suddenDeath");
                // Drawn 20 px below the timer, centred, in the same colour.
                Constants.DrawString(this.m_spriteBatch, Constants.Font1, suddenDeathText, textPosition + new Vector2(0f, 20f), textColor, 0, new Vector2(Constants.MeasureString(Constants.Font1, suddenDeathText).X * 0.5f, 0f));
            }
        }

        #endregion
    }
}
