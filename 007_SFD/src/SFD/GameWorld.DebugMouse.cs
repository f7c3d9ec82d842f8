/*
 * Draws lines in world space and lets the mouse pick, drag and inspect physics objects. Every
 * mouse-driven path starts from GetMouseScreenPosition, converts that point through Camera into
 * Box2D coordinates, and resolves it to one object with GetObjectAtPosition, which queries both
 * the active and the background world. UpdateDebugMouse uses that pick to attach a Box2D mouse
 * joint while the left button is held in an editor test run. DrawDebugMouse uses it to outline the
 * hovered object and print a tooltip under the cursor. The fields m_debugMouseObject,
 * m_debugMouseJoint and m_debugMouseWorld are set together when a drag starts, the first two are
 * cleared together on release, and DrawDebugMouseJoint reads them to draw the drag line.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Input;
using SFD.States;

namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Tiles the texture vertically along the segment from worldPos1 toward worldPos2, with the
        /// tile pattern shifted by startOffset world units. The texture's top-center origin sits on
        /// the line, so each tile hangs from its placement point.
        /// </summary>
        internal void DrawLineTexture(SpriteBatch spriteBatch, Vector2 worldPos1, Vector2 worldPos2, Color color, Texture2D texture, float startOffset)
        {
            Vector2 direction;
            Vector2 origin;
            float rotation;
            Rectangle bounds = texture.Bounds;
            direction = worldPos1 - worldPos2;
            origin = new Vector2(texture.Width / 2f, 0f);
            // Subtracting π/2 turns the texture's height axis onto the line. The angle is taken
            // before Normalize, which is fine because Atan2 ignores the vector's length.
            rotation = (float)Math.Atan2(direction.Y, direction.X) - 1.5707964f;
            float lineLength = (worldPos1 - worldPos2).Length();
            direction.Normalize();
            // The step vector is applied to screen positions after conversion, so its Y is negated
            // to match the screen's axis as the code uses it.
            direction.Y *= -1f;
            // Wraps the offset into the range from 0 up to the texture height. For example, with
            // height 8 an offset of -3 gives -3 % 8 = -3, which becomes 5.
            startOffset %= texture.Height;
            if (startOffset < 0f)
            {
                startOffset += texture.Height;
            }
            worldPos1 = Camera.ConvertWorldToScreen(worldPos1);
            if (startOffset > 0f)
            {
                // The leading partial tile is cut from the bottom of the texture and drawn at the
                // start point. With height 8, offset 5 and length 20, the height is min(15, 5) = 5
                // and Y is 3, so rows 3 to 7 are drawn.
                bounds.Height = (int)Math.Round(Math.Min(lineLength - startOffset, startOffset), 0);
                bounds.Y = texture.Height - bounds.Height;
                spriteBatch.Draw(texture, worldPos1, new Rectangle?(bounds), color, -rotation, origin, Camera.ZoomUpscaled, SpriteEffects.None, 0f);
            }
            bounds.Y = 0;
            float segmentScreenLength = texture.Height * Camera.Zoom;
            // The index starts at a fraction so full tiles continue right after the partial piece.
            // With the same numbers, the first full tile is placed 0.625 tile lengths along the
            // line.
            float segmentIndex = startOffset / texture.Height;
            // Each pass draws one tile, and the last tile is clipped to the remaining length. With
            // length 20, offset 5 and height 8, i is 5 and draws 8 rows, then 13 and draws min(7,
            // 8) = 7 rows, so 5 + 8 + 7 = 20.
            for (float i = startOffset; i < lineLength; i += texture.Height)
            {
                bounds.Height = (int)Math.Round(Math.Min(lineLength - i, texture.Height), 0);
                spriteBatch.Draw(texture, worldPos1 - direction * segmentScreenLength * segmentIndex, new Rectangle?(bounds), color, -rotation, origin, Camera.ZoomUpscaled, SpriteEffects.None, 0f);
                segmentIndex += 1f;
            }
        }

        /// <summary>
        /// Works like the offset overload without the leading partial tile. It also trims the parts
        /// of the line that lie away from the screen and skips lines that are degenerate or still
        /// too long.
        /// </summary>
        internal void DrawLineTexture(SpriteBatch spriteBatch, Vector2 worldPos1, Vector2 worldPos2, Color color, Texture2D texture)
        {
            Vector2 direction;
            Vector2 origin;
            float rotation;
            Rectangle bounds = texture.Bounds;
            float lineLength = (worldPos1 - worldPos2).Length();
            direction = (worldPos1 - worldPos2);
            direction.Normalize();
            // Coinciding endpoints give a zero vector, and normalizing it yields a non-finite
            // vector, so nothing is drawn.
            if (!Box2D.XNA.MathUtils.IsValid(direction)) //Sanity check
            {
                return;
            }

            origin = new Vector2((float)texture.Width * 0.5f, 0f);
            rotation = (float)Math.Atan2(direction.Y, direction.X) - 1.5707964f;
            // This is the world length of one tile step, kept at 1 or more.
            float renderedLine = Math.Max((float)texture.Height, 1);

            //Make sure the line is not located outside the screen this avoids massive cpu usage for outside lines.
            Area screenWorldArea = Camera.GetScreenWorldBounds();
            // If the start point lies farther from the screen area than the whole line is long,
            // nothing is drawn. Otherwise the start is moved toward worldPos2 by a whole number of
            // tiles, which keeps the pattern aligned. For example, a distance of 37 with 8-unit
            // tiles gives (int)(37 / 8) = 4, a shift of 32.
            float distanceFromScreen = screenWorldArea.GetDistanceFromEdge(worldPos1);

            if (distanceFromScreen > lineLength)
            {
                return;
            }
            else if(distanceFromScreen > renderedLine)
            {
                worldPos1 -= direction * (int)(distanceFromScreen / renderedLine) * renderedLine;
            }

            // The same trimming is done at the other end, and this time the point is moved toward
            // worldPos1.
            distanceFromScreen = screenWorldArea.GetDistanceFromEdge(worldPos2);
            if (distanceFromScreen > lineLength)
            {
                return;
            }
            else if(distanceFromScreen > renderedLine)
            {
                worldPos2 += direction * (int)(distanceFromScreen / renderedLine) * renderedLine;
            }

            //Redo the distance after the changes above.
            lineLength = (worldPos1 - worldPos2).Length();

            // Rejects a trimmed line that is empty, non-finite, or longer than 1600 world units,
            // which caps how many tiles one call can draw.
            if (lineLength <= 0f || renderedLine < 1 || float.IsInfinity(lineLength) || float.IsNaN(lineLength) || lineLength > 1600)
            {
                return;
            }

            direction.Y *= -1f;
            worldPos1 = Camera.ConvertWorldToScreen(worldPos1);

            float segmentScreenLength = renderedLine * Camera.Zoom;
            if (renderedLine <= 0.1f)
            {
                return;
            }
            float segmentIndex = 0f;

            // Tiles are placed from the converted start at whole multiples of the screen tile
            // length, and the last one is clipped to what remains of the line.
            for (float i = 0f; i < lineLength; i += renderedLine)
            {
                bounds.Height = (int)Math.Round(Math.Min(lineLength - i, texture.Height), 0);
                spriteBatch.Draw(texture, worldPos1 - direction * segmentScreenLength * segmentIndex, new Rectangle?(bounds), color, -rotation, origin, Camera.ZoomUpscaled, SpriteEffects.None, 0f);
                segmentIndex += 1f;
            }
        }

        /// <summary>
        /// Draws an arrow from the center of one object to the center of another. Both ends are
        /// pulled inward by shorteningDistance only when the line is longer than four times that
        /// distance. With the default of 3, a line longer than 12 loses 3 units at each end.
        /// </summary>
        internal void DrawEditArrowLine(SpriteBatch spriteBatch, ObjectData fromObj, ObjectData toObj, Color color, float thickness, float shorteningDistance = 3f)
        {
            Vector2 to = toObj.GetWorldCenterPosition();
            Vector2 from = fromObj.GetWorldCenterPosition();

            Vector2 dir = (to - from);

            if (SFDMath.CalcSafeLength(dir) > (shorteningDistance * 4.0f))
            {
                dir.Normalize();

                if (MathUtils.IsValid(dir)) //if is NaN, dont calculate!
                {
                    to = to - (dir * shorteningDistance);
                    from = from + (dir * shorteningDistance);
                }
            }

            DrawLine(spriteBatch, from, to, color, thickness); //Main line of the arrow

            // The arrowhead is drawn only when dir is finite. dir is normalized again because the
            // shortening branch may have been skipped.
            if (MathUtils.IsValid(dir))
            {
                dir.Normalize();

                Vector2 point1 = dir;
                Vector2 point2 = dir;

                const float ANGLE = 22;

                // The unit direction is rotated by plus and minus 22 degrees to get the two head
                // strokes.
                SFDMath.RotatePosition(ref point1, MathHelper.ToRadians(ANGLE), out point1);
                SFDMath.RotatePosition(ref point2, -MathHelper.ToRadians(ANGLE), out point2);

                //Create arrow lines
                DrawLine(spriteBatch, to, to - (point1 * 4.5f), color, thickness);
                DrawLine(spriteBatch, to, to - (point2 * 4.5f), color, thickness);
            }
        }

        /// <summary>
        /// Draws a solid line by stretching the 1×1 WhitePixel texture. Both points are converted
        /// to screen first, so the length and the thickness are in screen pixels. The sprite is
        /// centered at the midpoint with origin (0.5, 0.5) and rotated to the screen direction. For
        /// example, points 10 pixels apart give a 10 × thickness sprite.
        /// </summary>
        internal void DrawLine(SpriteBatch spriteBatch, Vector2 worldPos1, Vector2 worldPos2, Color color, float thickness = 1f)
        {
            Vector2 screenPos2 = Camera.ConvertWorldToScreen(worldPos2);
            Vector2 screenPos1 = Camera.ConvertWorldToScreen(worldPos1);
            Vector2 screenDelta = screenPos1 - screenPos2;

            float length = (screenPos1 - screenPos2).Length();

            spriteBatch.Draw(Constants.WhitePixel, screenPos1 + ((screenPos2 - screenPos1) * 0.5f), null, color, (float)Math.Atan2(screenDelta.Y, screenDelta.X), new Vector2(0.5f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Resets b2_flagsSet to false.
        /// </summary>
        public void InvalidateFlags()
        {
            this.b2_flagsSet = false;
        }

        private void UpdateDebugMouse()
        {
            // Mouse dragging works only during an editor test run.
            if (m_game.CurrentState != State.EditorTestRun) return;

            if (Mouse.LeftButton.IsPressed)
            {
                if (m_debugMouseObject == null)
                {
                    // The pick respects locked and hidden layers, prefers dynamic bodies, and
                    // skips objects whose MapObjectID contains JOINT or SOUNDAREA.
                    ObjectData target = GetObjectAtMousePosition(false, false, true, new string[] { "JOINT", "SOUNDAREA" });
                    // Only a dynamic object can be grabbed. If the pick fails, the field stays
                    // null and the pick is tried again next frame while the button is held.
                    if (target != null && target.IsDynamic)
                    {
                        m_debugMouseObject = target;
                    }

                    if (m_debugMouseObject != null)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Adding debugmouse object");

                        // The joint ties the world's ground body to the picked body. Its target
                        // starts at the mouse, and localAnchor stores the grab point in body
                        // coordinates so the body is held where it was clicked.
                        Box2D.XNA.MouseJointDef jd = new Box2D.XNA.MouseJointDef();
                        jd.target = Camera.ConvertScreenToBox2D(this.GetMouseScreenPosition());
                        jd.localAnchor = m_debugMouseObject.Body.GetLocalPoint(jd.target);

                        // The force limit scales with the mass of the body plus every body welded
                        // to it. For example, masses of 2 and 1 give a maxForce of 3 × 150 = 450.
                        float totalMass = m_debugMouseObject.Body.GetMass();
                        List<Box2D.XNA.Body> welded = m_debugMouseObject.Body.GetConnectedWeldedBodies();
                        if (welded != null)
                        {
                            for (int i = 0; i < welded.Count; i++)
                            {
                                totalMass += welded[i].GetMass();
                            }
                        }

                        jd.maxForce = totalMass * 150.0f;
                        // A damping ratio of 1 and a frequency of 40 Hz make the joint follow the
                        // mouse stiffly without oscillating.
                        jd.dampingRatio = 1.0f;
                        jd.frequencyHz = 40.0f;
                        jd.collideConnected = false;

                        // The world is stored so that release destroys the joint in the same world
                        // that created it.
                        m_debugMouseWorld = m_debugMouseObject.Body.GetWorld();
                        jd.bodyA = m_debugMouseWorld.GroundBody;
                        jd.bodyB = m_debugMouseObject.Body;

                        m_debugMouseJoint = (MouseJoint)m_debugMouseObject.Body.GetWorld().CreateJoint(jd);
                    }
                }

                // Every frame the button stays down, the joint target moves to the current mouse
                // position.
                if (m_debugMouseObject != null && !m_debugMouseObject.IsDisposed)
                {
                    m_debugMouseJoint.SetTarget(Camera.ConvertScreenToBox2D(this.GetMouseScreenPosition()));

                    // A grabbed player is put into the falling state once, unless it is removed or
                    // already falling.
                    if (m_debugMouseObject.IsPlayer)
                    {
                        Player player = (Player)m_debugMouseObject.InternalData;

                        if (!player.IsRemoved && !player.Falling)
                        {
                            player.Fall();
                        }
                    }
                }
            }
            else
            {
                // On release, the joint is destroyed only while the object is not disposed. Both
                // fields are then cleared so the next press starts a new pick.
                if (m_debugMouseObject != null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Releasing debugmouse object");

                    if (m_debugMouseJoint != null && !m_debugMouseObject.IsDisposed)
                    {
                        m_debugMouseWorld.DestroyJoint(m_debugMouseJoint);
                    }

                    m_debugMouseJoint = null;
                    m_debugMouseObject = null;
                }
            }
        }

        /// <summary>
        /// Picks at the mouse position, limited to the current EditGroupID.
        /// </summary>
        private ObjectData GetObjectAtMousePosition(bool ignoreLockedLayers, bool ignoreHiddenLayers, bool prioritizeDynamicObjects, string[] ignoreObjectsContaining)
        {
            Vector2 mousePos = GetMouseScreenPosition();
            Vector2 mousePosBox2D = Camera.ConvertScreenToBox2D(mousePos);
            return this.GetObjectAtPosition(mousePosBox2D, ignoreLockedLayers, ignoreHiddenLayers, prioritizeDynamicObjects, this.EditGroupID, ignoreObjectsContaining);
        }

        public Vector2 GetMouseWorldPosition()
        {
            Vector2 mousePos = GetMouseScreenPosition();
            return Camera.ConvertScreenToWorld(mousePos);
        }

        private Vector2 GetMouseScreenPosition()
        {
            // The raw mouse position is used in every state except Editor, which includes the test
            // run.
            Vector2 mousePos = new Vector2(Mouse.X, Mouse.Y);

            if (m_game.CurrentState == State.Editor)
            {
                //Needed when using multiple layers
                mousePos = StateEditor.MousePosition;
            }

            return mousePos;
        }

        /// <summary>
        /// Returns the best-ranked pickable object whose fixture contains the point. If none is
        /// found, it returns the first hit object whose LocalRenderLayer is -1, or null.
        /// </summary>
        private ObjectData GetObjectAtPosition(Vector2 box2DPos, bool handleLockedLayers, bool handleHiddenLayers, bool prioritizeDynamicObjects, ushort groupID, string[] ignoreObjectsContaining)
        {
            string[] ignoreStrings = null;
            // The ignore strings are uppercased before they are matched against MapObjectID with
            // Contains. A null list becomes an empty array, which ignores nothing.
            if (ignoreObjectsContaining != null)
            {
                ignoreStrings = new string[ignoreObjectsContaining.Length];
                for (int i = 0; i < ignoreObjectsContaining.Length; i++)
                {
                    ignoreStrings[i] = ignoreObjectsContaining[i].ToUpper();
                }
            }
            else
            {
                ignoreStrings = new string[0];
            }

            Vector2 worldPosition = Converter.Box2DToWorld(box2DPos);

            AABB aabb = new AABB();
            // The query box only narrows the candidates, and the exact hit is decided by
            // fixture.TestPoint.
            AABB.Create(ref aabb, box2DPos, box2DPos, 0.2f);

            ObjectData hitObject = null;
            ObjectData backupHitObject = null;

            // Fixtures from both worlds compete under the same ranking.
            foreach (Box2D.XNA.World world in new Box2D.XNA.World[] { b2_world_active, b2_world_background })
            {
                world.QueryAABB(fixture =>
                {
                    if (fixture != null && fixture.GetUserData() != null && fixture.TestPoint(box2DPos))
                    {
                        ObjectData target = ObjectData.Read(fixture);
                    
                        bool ignore = false;
                        // A nonzero groupID accepts only members of that group, while 0 accepts
                        // any group.
                        if (groupID > 0 && target.GroupID != groupID) ignore = true;
                        else
                        {
                            foreach (string ignoreObject in ignoreStrings)
                            {
                                if (target.MapObjectID.Contains(ignoreObject))
                                {
                                    ignore = true;
                                    break;
                                }
                            }
                        }
                        if (!ignore)
                        {
                            if (target.LocalRenderLayer != -1) //-1 = override layers but dont render
                            {
                                LayerStatus layerStatus = EditGetLayerStatus(target);
                                // When these flags are true, locked or hidden layers count as
                                // pickable for this test.
                                if (handleLockedLayers)
                                {
                                    layerStatus.IsLocked = false;
                                }
                                if (handleHiddenLayers)
                                {
                                    layerStatus.IsVisible = true;
                                }

                                if (!layerStatus.IsLocked && layerStatus.IsVisible)
                                {
                                    // A candidate can replace the current hit in these cases: no
                                    // hit exists yet; dynamic objects are preferred and it is
                                    // dynamic over a static hit; it has a higher DrawCategory; or
                                    // it ties on category and is higher by render layer, then by Z
                                    // order.
                                    if (hitObject == null ||
                                        (prioritizeDynamicObjects && hitObject.Body.GetType() == BodyType.Static && target.Body.GetType() ==  BodyType.Dynamic) ||
                                        target.Tile.DrawCategory > hitObject.Tile.DrawCategory ||
                                        (target.Tile.DrawCategory == hitObject.Tile.DrawCategory && target.LocalRenderLayer > hitObject.LocalRenderLayer) ||
                                        (target.Tile.DrawCategory == hitObject.Tile.DrawCategory && target.LocalRenderLayer == hitObject.LocalRenderLayer && target.GetZOrder() > hitObject.GetZOrder()))
                                    {
                                        // This check stops a static candidate from replacing a
                                        // dynamic hit when dynamic objects are preferred, and it
                                        // requires EditCheckTouch at the world point. For example,
                                        // a static object in category 3 still loses to a dynamic
                                        // hit in category 1.
                                        if ((!prioritizeDynamicObjects || hitObject == null || hitObject.Body.GetType() == BodyType.Static || target.Body.GetType() == BodyType.Dynamic) && EditCheckTouch(target, worldPosition))
                                        {
                                            hitObject = target;
                                        }
                                    }
                                }
                            }
                            else if (backupHitObject == null)
                            {
                                backupHitObject = target;
                            }
                        }
                    }
                    // Returning true keeps the query going so every overlapping fixture is
                    // considered.
                    return true;
                }, ref aabb);
            }
            if (hitObject != null)
            {
                return hitObject;
            }
            return backupHitObject;
        }

        /// <summary>
        /// The hovered object is picked without preferring dynamic bodies and without an ignore
        /// list. Its shape is tinted red, or green when the selection filter includes it, and its
        /// details are printed below and left of the cursor.
        /// </summary>
        private void DrawDebugMouse(bool drawShape, bool drawData, bool ignoreLockedLayers, bool ignoreHiddenLayers)
        {
            if (!drawShape && !drawData) return;

            Vector2 mousePos = this.GetMouseScreenPosition();
            Vector2 mousePosBox2D = Camera.ConvertScreenToBox2D(mousePos);

            ObjectData hitObject = null;
            hitObject = this.GetObjectAtPosition(mousePosBox2D, ignoreLockedLayers, ignoreHiddenLayers, false, this.EditGroupID, null);

            if (hitObject != null)
            {
                if (drawShape)
                {
                    Color drawColor = new Color(0.45f, 0.2f, 0.2f, 0.45f);
                    if (m_editSelectionFitler.CheckTargetIncluded(hitObject))
                    {
                        drawColor = new Color(0.2f, 0.45f, 0.2f, 0.45f);
                    }

                    Transform bodyTransform;
                    hitObject.Body.GetTransform(out bodyTransform);
                    hitObject.Body.GetWorld().DrawShape(hitObject.Body.GetFixtureList(), bodyTransform, drawColor);
                }

                if (drawData)
                {
                    //Render text at mouse position
                    Vector2 pos = mousePos;
                    int textX = (int)pos.X - 20;
                    int textY = (int)pos.Y + 20;
                    // Half the height of a two-line string gives one line's height, including the
                    // spacing between lines.
                    int lineHeight = (int)Constants.MeasureString(DebugDraw._font, "ID\nID").Y / 2;

                    // The rows print in a fixed order. A row that does not apply is skipped
                    // without moving textY, so no blank lines appear.
                    for(int debugType = 0; debugType < 5; debugType++)
                    {
                        switch(debugType)
                        {
                            case 0: //Print object id
                                {
                                    int objectID = hitObject.ObjectID;
                                    string mapObjectID = objectID.ToString();

                                    string customIDN = hitObject.CustomIDName;

                                    if(!string.IsNullOrEmpty(customIDN))
                                    {
                                        //Truncate string
                                        if(customIDN.Length > 20)
                                        {
                                            // A name longer than 20 characters is cut to 18
                                            // characters plus "..", so it is 20 characters at
                                            // most.
                                            customIDN = customIDN.Substring(0, 18) + "..";
                                        }
                                        mapObjectID += " '" + customIDN + "'";
                                    }
                                    
                                    // The label uses the tile's name, or MapObjectID when there is
                                    // no tile.
                                    b2_debugDraw.DrawString(textX, textY, new Color(1f, 1f, 0.6f, 1f), LanguageHelper.GetText("mapEditor.tooltop.objectNameAndID", hitObject.Tile != null ? hitObject.Tile.Name : hitObject.MapObjectID, mapObjectID));
                                    textY += lineHeight;
                                    break;
                                }
                            case 1: //Print group id
                                {
                                    if(hitObject.GroupID > 0)
                                    {
                                        string groupID = hitObject.GroupID.ToString();
                                        GroupInfo info = null;
                                        if (this.GroupInfo.TryGetValue(hitObject.GroupID, out info))
                                        {
                                            // The label uses the group marker's custom name, or
                                            // "?" when the group has no marker. A group missing
                                            // from GroupInfo shows only its number.
                                            string customIDN = info.Marker != null ? info.Marker.CustomIDName : "?";
                                            if (!string.IsNullOrEmpty(customIDN))
                                            {
                                                //Truncate string
                                                if (customIDN.Length > 20)
                                                {
                                                    customIDN = customIDN.Substring(0, 18) + "..";
                                                }
                                                groupID += " '" + customIDN + "'";
                                            }
                                        }

                                        b2_debugDraw.DrawString(textX, textY, Color.LightBlue, LanguageHelper.GetText("mapEditor.tooltop.memberInGroup", groupID));
                                        textY += lineHeight;
                                    } 
                                    break;
                                }
                            case 2: //Print size xy
                                {
                                    int xSize;
                                    int ySize;
                                    hitObject.GetObjectSize(out xSize, out ySize);
                                    // The size row is shown only when either dimension is
                                    // positive.
                                    if (xSize > 0 || ySize > 0)
                                    {
                                        b2_debugDraw.DrawString(textX, textY, Color.White, LanguageHelper.GetText("mapEditor.tooltop.sizeXY", xSize.ToString(), ySize.ToString()));
                                        textY += lineHeight;
                                    }
                                    break;
                                }
                            case 3: //Print position xy
                                {
                                    Vector2 worldPosition = hitObject.GetWorldPosition();
                                    // The "0.#" format keeps at most one decimal, so 12.34 prints
                                    // as 12.3 and 5.0 prints as 5.
                                    b2_debugDraw.DrawString(textX, textY, Color.White, LanguageHelper.GetText("mapEditor.tooltop.positionXY", string.Format("{0:0.#}", worldPosition.X), string.Format("{0:0.#}", worldPosition.Y)));
                                    textY += lineHeight;
                                    break;
                                }
                            case 4: //Print angle degrees and radiant
                                {
                                    float angle = hitObject.GetAngle();
                                    // The angle is reduced modulo 2π, and the row is hidden when
                                    // the angle is within 0.001 of 0 or 2π. For example, 6.2829
                                    // stays 6.2829, and 6.2829 + 0.001 is not below 2π, so nothing
                                    // is printed.
                                    angle %= (float)Math.PI * 2.0f;
                                    const float epsilon = 0.001f;
                                    if (Math.Abs(angle) > epsilon && angle + epsilon < (float)Math.PI * 2.0f)
                                    {
                                        b2_debugDraw.DrawString(textX, textY, Color.White, LanguageHelper.GetText("mapEditor.tooltop.angleDegAndRad", string.Format("{0:0.0}", Converter.ToDegrees(angle)), string.Format("{0:0.00}", angle)));
                                        textY += lineHeight;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a drag is active, draws an orange segment in Box2D coordinates from the joint's
        /// anchor on the grabbed body to the mouse.
        /// </summary>
        private void DrawDebugMouseJoint()
        {
            Vector2 mousePos = this.GetMouseScreenPosition();
            Vector2 mousePosBox2D = Camera.ConvertScreenToBox2D(mousePos);
            if (m_debugMouseObject != null && !m_debugMouseObject.IsDisposed)
            {
                Vector2 jointAnchorB = m_debugMouseJoint.GetAnchorB();
                b2_debugDraw.DrawSegment(jointAnchorB, mousePosBox2D, Color.Orange);
            }
        }
    }
}
