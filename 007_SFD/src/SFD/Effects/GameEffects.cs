/*
 * Keeps a world's active effects in one list that Update advances and prunes, disposing each
 * effect once it reports Finished. Draw renders only the effects of one category layer per call.
 * Add also tracks TraceSpawner effects in ExistingTraceSpawners, and Update and Clear remove them
 * from it together with the main list, so the two lists stay in step.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    /// <summary>
    /// The effects playing in a game world, drawn by their category layer.
    /// </summary>
    public class GameEffects
    {
        private List<BaseEffect> m_effects;

        /// <summary>
        /// Gets the trace spawners that are still running
        /// </summary>
        public List<TraceSpawner> ExistingTraceSpawners { get; private set; }

        /// <summary>
        /// When set, every added effect is also collected here
        /// </summary>
        public List<BaseEffect> CreatedBaseEffects { get; set; }

        public GameEffects()
        {
            m_effects = new List<BaseEffect>();
            this.ExistingTraceSpawners = new List<TraceSpawner>();
        }

        public int Count
        {
            get { return m_effects.Count; }
        }

        /// <summary>
        /// Takes any number of effects. A null array does nothing and null entries are skipped, so
        /// Add(a, null, b) stores a and b.
        /// </summary>
        public void Add(params BaseEffect[] effects)
        {
            if (effects == null)
            {
                return;
            }
            foreach (BaseEffect effect in effects)
            {
                if (effect == null)
                {
                    continue;
                }
                m_effects.Add(effect);
                if (effect is TraceSpawner)
                {
                    this.ExistingTraceSpawners.Add((TraceSpawner)effect);
                }
                // Only effects added while this list is set are collected, and Clear never empties
                // it.
                if (this.CreatedBaseEffects != null)
                {
                    this.CreatedBaseEffects.Add(effect);
                }
            }
        }

        /// <summary>
        /// Updates the effects and removes the finished ones.
        /// </summary>
        public void Update(float ms)
        {
            // Walks backwards so that RemoveAt(i) only shifts effects already visited; with three
            // effects, removing index 1 still leaves index 0 to come.
            for (int i = m_effects.Count - 1; i >= 0; i--)
            {
                BaseEffect effect = m_effects[i];
                if (!effect.Finished)
                {
                    effect.Update(ms);
                }
                // Finished is checked again after Update, so an effect that finishes this frame is
                // removed now instead of staying until the next Update. An effect that was already
                // finished is removed without being updated.
                if (effect.Finished)
                {
                    m_effects.RemoveAt(i);
                    if (effect is TraceSpawner)
                    {
                        this.ExistingTraceSpawners.Remove((TraceSpawner)effect);
                    }
                    effect.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the effects of the given category layer.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int categoryLayer)
        {
            for (int i = 0; i < m_effects.Count; i++)
            {
                BaseEffect effect = m_effects[i];
                if (effect.DoDraw && !effect.Finished && effect.CategoryLayer == categoryLayer)
                {
                    effect.Draw(spriteBatch);
                }
            }
        }

        public void Clear()
        {
            foreach (BaseEffect effect in m_effects)
            {
                effect.Dispose();
            }
            m_effects.Clear();
            this.ExistingTraceSpawners.Clear();
        }
    }
}
