using System;
using System.Collections.Generic;
using System.Linq;
using Telveza.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;

namespace LevelEditor
{
    /// <summary>
    /// Places a series of brushes along a line.
    /// </summary>
    class BrushPlaceTool
    {
        // Prototype for brushes.
        Brush prototype;

        // List of generated brushes.
        List<Brush> brushes = new List<Brush>();

        // List of conflicts with other brushes.
        List<List<Brush>> conflicts = new List<List<Brush>>();

        // Start and end points.
        Vector2 start, end;

        /// <summary>
        /// Builds brushes by cloning this prototype, so its Origin (half extents) sets the step
        /// between placed brushes.
        /// </summary>
        public BrushPlaceTool(Brush prototype)
        {
            this.prototype = prototype;
        }

        public void SetRange(GridGuide guide, Layer layer, Vector2 start, Vector2 end)
        {
            // Snap inputs to grid.
            start = guide.Snap(start);
            end = guide.Snap(end);

            // Go calculate the range.
            int xCount = 1 + (int)(Math.Abs(start.X - end.X) / (2 * prototype.Origin.X));
            // Each brush spans twice its Origin, so the count is how many whole widths fit between
            // the snapped points, plus one. Example: Origin.X 24, points 96 apart gives 1 + 96/48
            // = 3 columns.
            int yCount = 1 + (int)(Math.Abs(start.Y - end.Y) / (2 * prototype.Origin.Y));

            float xMin = Math.Min(start.X, end.X);
            float yMin = Math.Min(start.Y, end.Y);

            // Find all the other brushes in the range.
            List<Brush> overlap = new List<Brush>();
            // The query box covers the whole area the new brushes fill, which reaches one brush
            // past the larger snapped point, so a single brush queries its own area.
            Vector2 size = new Vector2(xCount * 2 * prototype.Origin.X, yCount * 2 * prototype.Origin.Y);
            Vector2 center = new Vector2(xMin, yMin) + size / 2f;
            layer.GetBrushesWithinBox(center, size, overlap);

            // Generate the brushes.
            conflicts.Clear();
            brushes.Clear();
            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    // Create a new brush and add it to the list.
                    Brush brush = (Brush)prototype.Clone();
                    brushes.Add(brush);

                    // Position the new brush.
                    brush.Position = new Vector2(xMin + (1 + 2 * x) * brush.Origin.X, yMin + (1 + 2 * y) * brush.Origin.Y);

                    // See what it conflicts with.
                    List<Brush> conflictList = null;
                    // Every brush gets an entry in conflicts, null when nothing overlaps, so
                    // conflicts[i] always matches brushes[i].
                    foreach (Brush oldBrush in overlap)
                    {
                        // Separating-axis test on axis-aligned boxes. Boxes that merely touch
                        // edges are not counted as overlapping.
                        if (!(oldBrush.Position.X + oldBrush.Origin.X <= brush.Position.X - brush.Origin.X ||
                            oldBrush.Position.X - oldBrush.Origin.X >= brush.Position.X + brush.Origin.X ||
                            oldBrush.Position.Y + oldBrush.Origin.Y <= brush.Position.Y - brush.Origin.Y ||
                              oldBrush.Position.Y - oldBrush.Origin.Y >= brush.Position.Y + brush.Origin.Y))
                        {
                            if (conflictList == null)
                                conflictList = new List<Brush>();

                            conflictList.Add(oldBrush);
                        }
                    }

                    // Add the conflict list.
                    conflicts.Add(conflictList);
                }
            }

            // Remember the start and end.
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Call SetRange or SetLocation first; the brushes added here are the same instances built
        /// there, not copies.
        /// </summary>
        public void AddToLayer(Layer layer)
        {
            // Fill out the level.
            for (int i = 0; i < brushes.Count; i++)
            {
                // Remove old blocks,if any.
                if (conflicts[i] != null)
                    foreach (Brush oldBrush in conflicts[i])
                        layer.RemoveEntity(oldBrush);

                // Add the new brush.
                layer.AddEntity(brushes[i]);
            }
        }

        /// <summary>
        /// Conflicting brushes are tinted differently so the user sees which existing brushes would
        /// be replaced.
        /// </summary>
        public void Draw(Renderer renderer, Camera camera, float parallax,
            Color okTint, Color conflictTint)
        {
            renderer.BeginLayer(true);

            // Go draw the range.
            for (int i = 0; i < brushes.Count; i++)
            {
                if (conflicts[i] == null)
                {
                    // No conflict, so draw with the ok tint.
                    brushes[i].Draw(renderer, camera, parallax, okTint);
                }
                else
                {
                    // Conflict, so draw with the conflict tint.
                    brushes[i].Draw(renderer, camera, parallax, conflictTint);
                }
            }
            renderer.EndLayer();
        }

        /// <summary>
        /// A single placement is a range whose start and end are the same point, giving one brush.
        /// </summary>
        public void SetLocation(GridGuide guide, Layer layer, Vector2 position)
        {
            SetRange(guide, layer, position, position);
        }
    }
}
