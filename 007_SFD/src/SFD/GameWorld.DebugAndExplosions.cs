/*
 * Draws the physics debug overlay and editor helpers, scatters debris around a source object, and
 * paces explosions. DrawDebug builds the Box2D debug flags once and sets an orthographic
 * projection over the camera's view in Box2D units. It then layers mouse data, the editor grid and
 * world zones, active bodies, projectile rays, activation ranges, recent explosion lines and
 * editor selections, and finishes by flushing shapes and then strings. TriggerExplosion fires at
 * once only while the queue is empty and the per-cycle counter is below 1; otherwise it queues,
 * and HandleQueuedExplosions drains that queue in order while the counter allows.
 * UpdateRecentExplosions ages the recent explosions that the debug drawing and
 * TriggerExplosionCheckNewCreatedObject both read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Box2D.XNA;
using SFD.Input;
using Microsoft.Xna.Framework.Graphics;

using SFD.Tiles;
using SFD.States;
using SFD.Weapons;
using SFD.Projectiles;

using SFD.Effects;



namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Each layer is switched on by its bit in drawDebugFlags, but editor state can force
        /// layers on regardless of the flags passed in.
        /// </summary>
        internal void DrawDebug(DrawDebugFlags drawDebugFlags)
        {        
            bool drawActive = (drawDebugFlags & DrawDebugFlags.DrawActive) != 0;
            bool drawDebugMouseData = (drawDebugFlags & DrawDebugFlags.DrawDebugMouseData) != 0;
            bool drawDebugMouseShape = (drawDebugFlags & DrawDebugFlags.DrawDebugMouseShape) != 0;
            bool drawDebugMouseLine = (drawDebugFlags & DrawDebugFlags.DrawDebugMouseLine) != 0;

            // While an object property is being edited, the mouse shape and data are forced on so
            // the target under the cursor stays visible.
            if (m_editTargetObjectPropertyInstance != null)
            {
                drawDebugMouseShape = true;
                drawDebugMouseData = true;
            }

            if (m_game.CurrentState == State.Editor || m_game.CurrentState == State.EditorTestRun)
            {
                // Holding right Alt calls ToggleDrawShapes(1) on every frame it is held and forces
                // the body, mouse data and mouse shape layers on. The same key state is also
                // passed to DrawDebugMouse below.
                if(Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt))
                {
                    this.ToggleDrawShapes(1);

                    //Make sure everything is drawn
                    drawActive = true;
                    drawDebugMouseData = true;
                    drawDebugMouseShape = true;
                }
            }

            //Always made sure that the mouse data is shown
            if (m_game.CurrentState == State.Editor)
            {
                drawDebugMouseData = true;
            }

            // The flags are composed only once, guarded by b2_flagsSet, so later changes to
            // b2_settings have no effect until that field is cleared. Each setting is multiplied
            // by its flag bit: a value of 1 adds the bit and 0 adds nothing. drawShapes is added
            // as it stands, so its own value is the shape bit.
            if (!this.b2_flagsSet)
            {
                uint flags = 0;
                flags += this.b2_settings.drawShapes;
                flags += (this.b2_settings.drawJoints * (uint)DebugDrawFlags.Joint);
                flags += (this.b2_settings.drawAABBs * (uint)DebugDrawFlags.AABB);
                flags += (this.b2_settings.drawPairs * (uint)DebugDrawFlags.Pair);
                flags += (this.b2_settings.drawCOMs * (uint)DebugDrawFlags.CenterOfMass);
                this.b2_debugDraw.Flags = (DebugDrawFlags)flags;
                this.b2_flagsSet = true;
            }

            // View half-extents in Box2D units are GameSFD.WIDTH2f and HEIGHT2f scaled by 0.04 and
            // divided by zoom. For example, 400 at zoom 2 gives 400 * 0.04 / 2 = 8 units on each
            // side of the camera position.
            Vector2 sizeCamera = new Vector2(GameSFD.WIDTH2f * 0.04f, GameSFD.HEIGHT2f * 0.04f);
            sizeCamera *= 1 / Camera.Zoom;
            Vector2 posCamera = Converter.ConvertWorldToBox2D(Camera.Position);
            Vector2 bottomCamera = posCamera - sizeCamera;
            Vector2 topCamera = posCamera + sizeCamera;

            // The projection maps bottomCamera..topCamera onto the screen, so every later draw
            // call takes Box2D coordinates with Y increasing upward. Apply must run before any
            // segment is drawn.
            this.b2_simpleColorEffect.Projection = Matrix.CreateOrthographicOffCenter(bottomCamera.X, topCamera.X, bottomCamera.Y, topCamera.Y,
                                                                                          -1f, 1f);
            this.b2_simpleColorEffect.Techniques[0].Passes[0].Apply();

            // Any exception thrown while drawing is swallowed by the catch below, and finally
            // always flushes the shapes queued so far.
            try
            {
                DrawDebugMouse(drawDebugMouseShape, drawDebugMouseData, false, Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt));

                if(drawDebugMouseLine)
                {
                    DrawDebugMouseJoint();
                }

                //Draw world center
                if (this.EditMode)
                {
                    // Only a grid size above 1 is drawn. A size of zero or less would never
                    // advance the line loops below.
                    if (this.EditDrawGrid && this.EditGridSize > 1)
                    {
                        float gridSize = Converter.ConvertWorldToBox2D((float)this.EditGridSize);
                        // This is called before Camera.WorldTop and WorldLeft are read below.
                        Camera.CalculateCameraArea(true);

                        //Draw lines
                        Color gridColor = Constants.EDITOR.GRID_COLOR;

                        //Determine top left grid size
                        float gridX = Converter.ConvertWorldToBox2D((float)Math.Floor(Camera.WorldTop / this.EditGridSize) * this.EditGridSize);

                        while (gridX > bottomCamera.Y)
                        {
                            b2_debugDraw.DrawSegment(new Vector2(bottomCamera.X, gridX), new Vector2(topCamera.X, gridX), gridColor);
                            gridX -= gridSize;
                        }

                        // gridY holds the X of each vertical line. It starts at WorldLeft floored
                        // to a grid multiple and steps right until it passes the view's right
                        // edge.
                        float gridY = Converter.ConvertWorldToBox2D((float)Math.Floor(Camera.WorldLeft / this.EditGridSize) * this.EditGridSize);

                        while (gridY < topCamera.X)
                        {
                            b2_debugDraw.DrawSegment(new Vector2(gridY, bottomCamera.Y), new Vector2(gridY, topCamera.Y), gridColor);
                            gridY += gridSize;
                        }
                    }

                    // Each world-origin axis is drawn only when it lies strictly inside the view.
                    // Each axis spans the full view width or height.
                    if (this.EditDrawCenter)
                    {
                        Vector2 worldCenter = Converter.ConvertWorldToBox2D(Vector2.Zero);
                        //Vertical
                        if (worldCenter.X > bottomCamera.X && worldCenter.X < topCamera.X)
                        {
                            b2_debugDraw.DrawSegment(new Vector2(worldCenter.X, bottomCamera.Y), new Vector2(worldCenter.X, topCamera.Y), Constants.EDITOR.WORLD_CENTER_V_COLOR);
                        }
                        //Horizontal
                        if (worldCenter.Y > bottomCamera.Y && worldCenter.Y < topCamera.Y)
                        {
                            b2_debugDraw.DrawSegment(new Vector2(bottomCamera.X, worldCenter.Y), new Vector2(topCamera.X, worldCenter.Y), Constants.EDITOR.WORLD_CENTER_H_COLOR);
                        }
                    }

                    // Camera and border bounds are outlined as world rectangles. From the world
                    // bounds, only the bottom edge is drawn, as a line across the view.
                    if (this.EditDrawWorldZones)
                    {
                        this.DrawDebugWorldRectangle(this.BoundsCamera, Constants.EDITOR.WORLD_CAMERA_COLOR);
                        this.DrawDebugWorldRectangle(this.BoundsBorders, Constants.EDITOR.WORLD_BORDERS_COLOR);

                        float hLineY = Converter.ConvertWorldToBox2D(this.BoundsWorld.Bottom);

                        if (hLineY > bottomCamera.Y && hLineY < topCamera.Y)
                        {
                            b2_debugDraw.DrawSegment(new Vector2(bottomCamera.X, hLineY), new Vector2(topCamera.X, hLineY), Constants.EDITOR.WORLD_BOUNDS_COLOR);
                        }
                    }
                }

                if(drawActive)
                {
                    b2_world_active.DrawDebugData();
                }

                //Draw explosion debug stuff
                if (drawActive)
                {
                    // m_lastUpdateTime divided by 1000 is passed to each projectile, so the yellow
                    // ray and red box show what the projectile yields for that step.
                    float totalMsFromLastUpdate = (float)m_lastUpdateTime / 1000f;
                    foreach (Projectile projectile in this.Projectiles)
                    {
                        RayCastInput rayCastInput;
                        projectile.GetRayCastInput(out rayCastInput, totalMsFromLastUpdate);
                        b2_debugDraw.DrawSegment(rayCastInput.p1, rayCastInput.p2, Color.Yellow);

                        AABB aabb;
                        projectile.GetAABB(out aabb, totalMsFromLastUpdate);
                        b2_debugDraw.DrawAABB(ref aabb, Constants.COLORS.RED);
                    }

                    // Objects that are activateable or highlighted get a circle at their body
                    // position. Its radius is ActivateRange converted to Box2D units. Static
                    // objects are handled the same way below.
                    foreach (KeyValuePair<int, ObjectData> od in this.DynamicObjects)
                    {
                        if (od.Value.Activateable || od.Value.ActivateableHighlightning)
                        {
                            b2_debugDraw.DrawCircle(od.Value.Body.GetPosition(), Converter.WorldToBox2D(od.Value.ActivateRange),
                                                    new Color(0, 200, 200, 200));
                        }
                    }

                    foreach (KeyValuePair<int, ObjectData> od in this.StaticObjects)
                    {
                        if (od.Value.Activateable || od.Value.ActivateableHighlightning)
                        {
                            b2_debugDraw.DrawCircle(od.Value.Body.GetPosition(), Converter.WorldToBox2D(od.Value.ActivateRange),
                                                   new Color(0, 200, 200, 200));
                        }
                    }

                    //Draw recent explosions area
                    for (int i = m_recentExplosions.Count - 1; i >= 0; i--)
                    {
                        foreach (ExplosionData.ExplosionLine explLine in m_recentExplosions[i].Lines)
                        {
                            b2_debugDraw.DrawSegment(explLine.RayCastInput.p1, explLine.RayCastInput.p2, Color.Red);
                            b2_debugDraw.DrawSegment(explLine.RayCastInputToNext.p1, explLine.RayCastInputToNext.p2, Color.Red);
                        }
                    }
                }

                if (this.EditMode)
                {
                    // Preview objects are drawn with the same body outline as active physics
                    // bodies.
                    if (this.EditPreviewObjects.Count > 0)
                    {
                        foreach (ObjectData preView in this.EditPreviewObjects)
                        {
                            this.b2_world_active.DrawDebugBody(preView.Body);
                        }
                    }

                    // Holding Space clears the one-frame highlight set and skips all selection
                    // drawing for this frame.
                    bool ignoreHighlight = Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Space);

                    if (ignoreHighlight)
                    {
                        this.EditHighlightObjectsOnce.Clear();
                    }
                    else if (this.EditSelectedObjects.Count > 0)
                    {
                        //New selection draw scheme
                        Dictionary<ushort, Area> drawnGroups = new Dictionary<ushort, Area>();

                        foreach (ObjectData od in this.EditSelectedObjects)
                        {
                            // Selected objects are removed from the one-frame highlight set so
                            // they are not outlined twice.
                            this.EditHighlightObjectsOnce.Remove(od);
                            FixedArray4<Vector2> drawnCorners = od.DrawEditHighlight(this.b2_world_active);
                            if (od.GroupID > 0)
                            {
                                Area groupRect = null;
                                if (!drawnGroups.TryGetValue(od.GroupID, out groupRect))
                                {
                                    groupRect = new Area(drawnCorners[0], 0);
                                    drawnGroups.Add(od.GroupID, groupRect);
                                }

                                for (int i = 0; i < 4; i++)
                                {
                                    if (groupRect.Left > drawnCorners[i].X)
                                    {
                                        groupRect.Left = drawnCorners[i].X;
                                    }
                                    if (groupRect.Right < drawnCorners[i].X)
                                    {
                                        groupRect.Right = drawnCorners[i].X;
                                    }
                                    if (groupRect.Bottom > drawnCorners[i].Y)
                                    {
                                        groupRect.Bottom = drawnCorners[i].Y;
                                    }
                                    if (groupRect.Top < drawnCorners[i].Y)
                                    {
                                        groupRect.Top = drawnCorners[i].Y;
                                    }
                                }
                            }
                        }

                        // Group boxes are drawn only when no group is entered (EditGroupID is 0).
                        // Their corners are already Box2D values, so the Box2D rectangle helper is
                        // used.
                        if (drawnGroups.Count > 0 && this.EditGroupID == 0)
                        {
                            foreach (KeyValuePair<ushort, Area> rect in drawnGroups)
                            {
                                this.DrawDebugBox2DRectangle(rect.Value, Color.LightBlue);
                            }
                        }

                        //Draw sizeable positions
                        if (EditSelectedObjects.Count == 1)
                        {
                            ObjectData od = this.EditSelectedObjects[0];
                            if (od.Tile.Sizeable != Tile.SIZEABLE.N)
                            {
                                Vector2 pos = Vector2.Zero;
                                if (od.GetSizeablePosition(Tile.SIZEABLE.H, out pos))
                                {
                                    this.DrawDebugWorldRectangle(new Area(pos, 1f), Color.White);
                                }
                                if (od.GetSizeablePosition(Tile.SIZEABLE.V, out pos))
                                {
                                    this.DrawDebugWorldRectangle(new Area(pos, 1f), Color.White);
                                }
                                if (od.GetSizeablePosition(Tile.SIZEABLE.D, out pos))
                                {
                                    this.DrawDebugWorldRectangle(new Area(pos, 1f), Color.White);
                                }
                            }
                        }

                        // During rotation, a small X marks the selection center. It uses two
                        // diagonals reaching 0.05 units along each axis from the center.
                        if (this.EditSelectedObjects.Count > 0 && m_editRotationInAction)
                        {
                            Vector2 center = this.EditGetActiveCenterOfSelection();
                            float length = 0.05f;
                            this.b2_world_active.DebugDraw.DrawSegment(
                                center - new Vector2(length, length),
                                center + new Vector2(length, length),
                                Color.White);
                            this.b2_world_active.DebugDraw.DrawSegment(
                                center - new Vector2(-length, length),
                                center + new Vector2(-length, length),
                                Color.White);
                        }

                        //Draw new highlights
                        if (this.EditHighlightObjectsOnce.Count > 0)
                        {
                            // odPlaced keeps duplicates from being drawn twice, and objects
                            // without a body are skipped. The set is cleared afterwards, so each
                            // highlight lasts one frame.
                            HashSet<ObjectData> odPlaced = new HashSet<ObjectData>();
                            foreach (ObjectData od in this.EditHighlightObjectsOnce)
                            {
                                if (!odPlaced.Contains(od))
                                {
                                    if (od.Body != null)
                                    {
                                        this.b2_world_active.DrawDebugBody(od.Body);
                                        odPlaced.Add(od);
                                    }
                                }
                            }
                            odPlaced.Clear(); odPlaced = null;
                            this.EditHighlightObjectsOnce.Clear();
                        }
                    }

                    //Draw current selection rectangle
                    if (m_editLeftMoveAction == EditLeftMoveAction.Select && EditSelectionArea.IsValidSelection)
                    {
                        Vector2 worldTopRight = Converter.ConvertWorldToBox2D(this.EditSelectionArea.GetTopRight());
                        Vector2 worldBottomLeft = Converter.ConvertWorldToBox2D(this.EditSelectionArea.GetBottomLeft());
                        Vector2 worldTopLeft = new Vector2(worldBottomLeft.X, worldTopRight.Y);
                        Vector2 worldBottomRight = new Vector2(worldTopRight.X, worldBottomLeft.Y);

                        this.b2_world_active.DebugDraw.DrawSegment(worldTopLeft, worldTopRight, Color.DarkGreen);
                        this.b2_world_active.DebugDraw.DrawSegment(worldBottomLeft, worldBottomRight, Color.DarkGreen);
                        this.b2_world_active.DebugDraw.DrawSegment(worldTopLeft, worldBottomLeft, Color.DarkGreen);
                        this.b2_world_active.DebugDraw.DrawSegment(worldTopRight, worldBottomRight, Color.DarkGreen);
                    }
                }
            }
            catch
            {
                // On a drawing failure with the grid on, zoom goes back to 1 (upscaled by 1.002)
                // and grid size to 8, which keeps the grid loops from running away on the next
                // frame.
                if (this.EditDrawGrid)
                {
                    Camera.Zoom = 1f;
                    Camera.ZoomUpscaled = Camera.Zoom * 1.002f;  //Upscale for rounding errors
                    this.EditGridSize = 8;
                }
            }
            finally
            {
                // Shapes must be flushed before the sprite batch begins below.
                this.b2_debugDraw.FinishDrawShapes();
            }

            //Draw strings
            m_spriteBatch.Begin();
            try
            {
                this.b2_debugDraw.FinishDrawString();
            }
            catch
            {
            }
            m_spriteBatch.End();
        }

        /// <summary>
        /// Outlines an Area whose corners are already in Box2D units, drawing top, bottom, left and
        /// right edges.
        /// </summary>
        private void DrawDebugBox2DRectangle(Area rect, Color color)
        {
            Vector2 corner0 = rect.TopLeft;
            Vector2 corner1 = rect.TopRight;
            Vector2 corner2 = rect.BottomLeft;
            Vector2 corner3 = rect.BottomRight;

            this.b2_debugDraw.DrawSegment(corner0, corner1, color);
            this.b2_debugDraw.DrawSegment(corner2, corner3, color);
            this.b2_debugDraw.DrawSegment(corner0, corner2, color);
            this.b2_debugDraw.DrawSegment(corner1, corner3, color);
        }

        /// <summary>
        /// Like DrawDebugBox2DRectangle, but it converts each world corner to Box2D units first.
        /// </summary>
        private void DrawDebugWorldRectangle(Area rect, Color color)
        {
            Vector2 corner0 = Converter.ConvertWorldToBox2D(rect.TopLeft);
            Vector2 corner1 = Converter.ConvertWorldToBox2D(rect.TopRight);
            Vector2 corner2 = Converter.ConvertWorldToBox2D(rect.BottomLeft);
            Vector2 corner3 = Converter.ConvertWorldToBox2D(rect.BottomRight);

            this.b2_debugDraw.DrawSegment(corner0, corner1, color);
            this.b2_debugDraw.DrawSegment(corner2, corner3, color);
            this.b2_debugDraw.DrawSegment(corner0, corner2, color);
            this.b2_debugDraw.DrawSegment(corner1, corner3, color);
        }

        public void SpawnDebris(ObjectData sourceObject, Vector2 center, float radius, string[] tileIDs)
        {
            // Only a non-client game owner spawns debris.
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Two or more pieces may start in any direction, within ±π. A single piece stays
                // within ±π/4 of the base direction.
                float baseAngle = 0;
                //Calculate base angle
                if (tileIDs.Length >= 2)
                {
                    baseAngle = Constants.RANDOM.NextFloat(-(float)Math.PI, (float)Math.PI);
                }
                else
                {
                    baseAngle = Constants.RANDOM.NextFloat(-0.785398185253143f, 0.785398185253143f);
                }

                for (int i = 0; i < tileIDs.Length; i++)
                {
                    string tileName = tileIDs[i];
                    // Pieces are spread evenly around the circle, offset by π/2. For example, with
                    // 4 pieces and base 0 the angles are π/2, π, 3π/2 and 2π.
                    float angle = baseAngle + 1.570796325f + (6.28318531f / (float)tileIDs.Length) * i;
                    Vector2 spawnPosition = new Vector2(center.X + (float)Math.Cos((float)angle) * radius, center.Y + (float)Math.Sin((float)angle) * radius);

                    //Check tile placement and correct spawn position
                    spawnPosition = Converter.WorldToBox2D(spawnPosition);
                    Vector2 gotoPosition = Vector2.Zero;
                    float closestDistance = 9999f;
                    // The point stays where it is if it lies inside any fixture; the reset
                    // discards any vertex found earlier. Otherwise the nearest polygon vertex in
                    // world coordinates is tracked.
                    for (Fixture f = sourceObject.Body.GetFixtureList(); f != null; f = f.GetNext())
                    {
                        if (f.TestPoint(spawnPosition))
                        {
                            closestDistance = 9999f;
                            break;
                        }
                        if (f.GetShape().ShapeType == ShapeType.Polygon)
                        {
                            PolygonShape pShape = (PolygonShape)f.GetShape();

                            for (int j = pShape.GetVertexCount() - 1; j >= 0; j--)
                            {
                                Vector2 localVertex = pShape.GetVertex(j);
                                //Convert to world
                                Vector2 worldVertex = sourceObject.Body.GetWorldPoint(localVertex);

                                float newDistance = Vector2.Distance(worldVertex, spawnPosition);
                                if (newDistance < closestDistance)
                                {
                                    gotoPosition = worldVertex;
                                    closestDistance = newDistance;
                                }
                            }
                        }
                        else if (f.GetShape().ShapeType == ShapeType.Circle)
                        {
                            CircleShape cShape = (CircleShape)f.GetShape();

                            float radiusBox2D = Converter.Box2DToWorld(cShape._radius);
                            // radiusBox2D is already converted to world units. When the spawn
                            // radius exceeds the circle's radius, the point is pulled in to 0.2
                            // inside the circle edge.
                            if (radius > radiusBox2D)
                            {
                                spawnPosition = new Vector2(center.X + (float)Math.Cos((float)angle) * (radiusBox2D - 0.2f), center.Y + (float)Math.Sin((float)angle) * (radiusBox2D - 0.2f));
                                spawnPosition = Converter.WorldToBox2D(spawnPosition);
                            }
                        }
                    }

                    // A point is snapped to its nearest vertex only if one was found closer than
                    // 9999 units.
                    if (closestDistance < 9999f)
                    {
                        spawnPosition = gotoPosition;
                    }

                    spawnPosition = Converter.Box2DToWorld(spawnPosition);

                    // Speed is 3.8 to 4.2 along the spawn angle, and the direction is then turned
                    // by a random angle within ±π/4. Spin is within ±4, and the initial rotation
                    // is within ±π/6.
                    float magnitude = Constants.RANDOM.NextFloat(3.8f, 4.2f);
                    Vector2 linearVelocity = new Vector2((float)Math.Cos(angle) * magnitude, (float)Math.Sin(angle) * magnitude);
                    SFDMath.RotatePosition(ref linearVelocity, Constants.RANDOM.NextFloat(-0.785398185253143f, 0.785398185253143f), out linearVelocity);
                    float angularVelocity = Constants.RANDOM.NextFloat(-4f, 4f);

                    // An empty tile name spawns nothing but still takes its angular slot. Each
                    // spawned piece copies the source object's burning and smoking state.
                    if (tileName != "")
                    {
                        SpawnObjectInformation soi = new SpawnObjectInformation(this.CreateObjectData(tileName), spawnPosition, Constants.RANDOM.NextFloat(-0.5235988f, 0.5235988f), 1, linearVelocity, angularVelocity);
                        soi.FireBurning = sourceObject.Fire.IsBurning;
                        soi.FireSmoking = sourceObject.Fire.IsSmoking;
                        this.CreateTile(soi);
                    }
                }

            }
        }

        /// <summary>
        /// An explosion runs at once only when nothing is queued and the per-cycle counter is below
        /// 1. Otherwise it is queued, so a new explosion never overtakes older ones.
        /// </summary>
        internal void TriggerExplosion(Vector2 worldPosition, float explosionDamage, bool serverOnly)
        {
            if (m_queuedExplosions.Count <= 0 && m_explosionsTriggeredThisCycle < 1)
            {
                m_explosionsTriggeredThisCycle++;
                TriggerExplosionInner(worldPosition, EXPLOSION_WORLD_RADIUS, explosionDamage, serverOnly);
            }
            else
            {
                m_queuedExplosions.Enqueue(new Tuple<Vector2, float, bool>(worldPosition, explosionDamage, serverOnly));
            }
        }

        /// <summary>
        /// Explosions are run in first-in, first-out order. Each one increments the counter, so a
        /// call that starts with the counter at 0 runs at most one.
        /// </summary>
        void HandleQueuedExplosions()
        {
            while (m_explosionsTriggeredThisCycle < 1 && m_queuedExplosions.Count > 0)
            {
                Tuple<Vector2, float, bool> triggerData = m_queuedExplosions.Dequeue();
                TriggerExplosionInner(triggerData.Item1, EXPLOSION_WORLD_RADIUS, triggerData.Item2, triggerData.Item3);
                m_explosionsTriggeredThisCycle++;
            }
        }

        /// <summary>
        /// An entry is removed only when its accumulated time has reached RECENT_EXPLOSION_LIFETIME
        /// and its cycle count has run out. Iterating backwards keeps RemoveAt from skipping
        /// entries.
        /// </summary>
        void UpdateRecentExplosions(float totalMs)
        {
            for (int i = m_recentExplosions.Count - 1; i >= 0; i--)
            {
                //Make sure explosion ray casts last for some cycles
                m_recentExplosions[i].Time += totalMs;
                m_recentExplosions[i].Cycles--;
                if (m_recentExplosions[i].Time >= RECENT_EXPLOSION_LIFETIME && m_recentExplosions[i].Cycles <= 0)
                {
                    m_recentExplosions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A newly created object is passed to every recent explosion, so it is affected by blasts
        /// still in their lifetime.
        /// </summary>
        void TriggerExplosionCheckNewCreatedObject(ObjectData od)
        {
            foreach (ExplosionData expl in m_recentExplosions)
            {
                expl.AffectObject(od);
            }
        }

        /// <summary>
        /// This convenience overload passes serverOnly as false.
        /// </summary>
        public void TriggerExplosion(Vector2 worldPosition, float explosionDamage)
        {
            TriggerExplosion(worldPosition, explosionDamage, false);
        }
    }
}
