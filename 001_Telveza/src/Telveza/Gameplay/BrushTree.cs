/*
 * Keeps every brush of a level in an indexed list and answers ray casts and box queries over them.
 * Brushes present at the last build are found through a two-dimensional k-d tree, and brushes
 * added since (the working set) are found by a linear scan. Each brush's box is taken as Position
 * plus or minus Origin on each axis, and LayerID is kept equal to the brush's index in the list.
 * Add only appends to the list and the working set, BuildAccelerationStructure rebuilds the tree
 * from all brushes and empties the working set, and Remove renumbers the rest and deletes the
 * brush from every leaf that holds it. Each public query combines the tree result with a scan of
 * the working set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Enums;
using Microsoft.Xna.Framework;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    /// <summary>
    /// A brush tree is an acceleration data structure used to speed up ray traces and brush lookups.
    /// The tree is a standard k-d tree that recursively splits the bounding volume in planes
    /// orthogonal to an axis chosen from the already-known list of brushes. A subset of brushes
    /// do not have a place in the tree yet and are tested linearly; this subset is called the "working set"
    /// here.
    /// 
    /// June 11, 2010: Previous versions (before this one) of the code erased and rebuilt the k-d tree
    /// each time the level changed. To speed things up, now the level only rebuilds the tree when it has to
    /// (ie; a brush was deleted), and the level will save important level information and work on an existing k-d tree.
    /// </summary>
    class BrushTree
    {
        /// <summary>
        /// Common base, so a child slot can hold either a node or a leaf; traversal tells them
        /// apart with type tests.
        /// </summary>
        private abstract class BrushTreeElement
        {
        }

        private class BrushTreeNode : BrushTreeElement
        {
            /// <summary>
            /// Coordinate of the splitting line on the axis named by xAxis; brushes are routed by
            /// comparing their box's start and end with it.
            /// </summary>
            public float split;
            /// <summary>
            /// True splits on X, false on Y; BuildElement alternates it at each level, starting
            /// with X at the root.
            /// </summary>
            public bool xAxis;
            /// <summary>
            /// Holds brushes whose box starts below split; a brush straddling split is in both
            /// children.
            /// </summary>
            public BrushTreeElement leftChild;
            /// <summary>
            /// Holds brushes whose box ends above split.
            /// </summary>
            public BrushTreeElement rightChild;
        }
        
        private class BrushTreeLeaf : BrushTreeElement
        {
            /// <summary>
            /// A private copy made by MakeLeaf, so Remove can delete from it without touching the
            /// list it was built from.
            /// </summary>
            public List<Brush> brushes;
        }

        /// <summary>
        /// Used as a set, so brushes that sit in several leaves are returned only once; cleared at
        /// the start of each public box query.
        /// </summary>
        IDictionary<Brush, Brush> setTester = new Dictionary<Brush, Brush>();

        /// <summary>
        /// A group with fewer brushes than this becomes a leaf without trying any split.
        /// </summary>
        private const int MIN_ELEMENTS = 40;
        /// <summary>
        /// Number of evenly spaced candidate split lines tried per node.
        /// </summary>
        private const int TEST_SPLITS = 10;
        /// <summary>
        /// Weights for the split heuristic: a split is kept only if traversal cost plus the
        /// expected brush tests on both sides is below the cost of testing every brush in the node.
        /// </summary>
        private const int COST_OF_TRAVERSAL = 5;
        private const int COST_OF_BRUSH = 1;

        /// <summary>
        /// Null until the first build with at least one brush; until then queries rely entirely on
        /// the working set.
        /// </summary>
        private BrushTreeElement root;

        private List<Brush> allBrushes = new List<Brush>();
        /// <summary>
        /// Working set: brushes added since the last build, tested one by one in every query.
        /// </summary>
        private List<Brush> unorganizedBrushes = new List<Brush>();

        public void Add(Brush brush)
        {
            // Set before the append, so it equals the brush's index in allBrushes.
            brush.LayerID = allBrushes.Count;

            allBrushes.Add(brush);
            // The tree is untouched, so the brush is found only through the linear scan until the
            // next build.
            unorganizedBrushes.Add(brush);
        }

        public void Remove(Brush brush)
        {
            brush.LayerID = -1;

            allBrushes.Remove(brush);
            unorganizedBrushes.Remove(brush);

            // Every brush after the removed one shifted down a slot, so all IDs are rewritten to
            // match the new indices; this costs time linear in the brush count.
            for (int i = 0; i < allBrushes.Count; i++)
            {
                allBrushes[i].LayerID = i;
            }

            if (root != null)
            {
                // Descends by the same start/end rule as MakeSplit, so it reaches every leaf
                // holding the brush, provided its Position and Origin have not changed since the
                // build.
                Remove(root, brush);
            }
        }

        /// <summary>
        /// pos is the box centre and size its full width and height. Results are appended to the
        /// caller's list, which is not cleared first. They are all brushes from leaves overlapping
        /// the box, not brushes checked against it individually.
        /// </summary>
        public void GetBrushesWithinBox(Vector2 pos, Vector2 size, List<Brush> brushes)
        {
            setTester.Clear();

            if (root != null) GetBrushesWithinBox(root, pos, size, brushes);
            
            // Working-set brushes are added without any box test; they are not in the tree, so
            // they can't duplicate tree results.
            brushes.AddRange(unorganizedBrushes);
        }
        
        /// <summary>
        /// Finds the nearest brush hit by the ray pos + t*dir for t up to maxT whose ray-trace
        /// geometry shares a category bit with categories; t is in units of dir, which is not
        /// normalized.
        /// </summary>
        public bool Intersect(Vector2 pos, Vector2 dir, CollisionCategories categories, float maxT, out Brush intersected, out float tValue)
        {
            tValue = float.PositiveInfinity;
            intersected = null;

            if (root != null) Intersect(root, pos, dir, categories, maxT, out intersected, out tValue);

            float t;
            Brush b;

            // The working set is scanned even after a tree hit, since a newer brush may be nearer.
            Intersect(unorganizedBrushes, pos, dir, categories, maxT, out b, out t);

            // Strict comparison, so on equal t the tree's brush is kept.
            if (t < tValue)
            {
                tValue = t;
                intersected = b;
            }

            return intersected != null;
        }

        public void BuildAccelerationStructure()
        {
            // With no brushes, the tree and working set are left as they are.
            if (allBrushes.Count == 0) return;

            // Every brush goes into the new tree, so the working set starts empty again.
            unorganizedBrushes.Clear();

            float xmin, ymin, xmax, ymax;

            xmin = ymin = float.PositiveInfinity;
            xmax = ymax = float.NegativeInfinity;

            // Bounding box of all brush boxes; it becomes the root's range for choosing split
            // candidates.
            foreach (Brush b in allBrushes)
            {
                if (b.Position.X - b.Origin.X < xmin) xmin = b.Position.X - b.Origin.X;
                if (b.Position.X + b.Origin.X > xmax) xmax = b.Position.X + b.Origin.X;

                if (b.Position.Y - b.Origin.Y < ymin) ymin = b.Position.Y - b.Origin.Y;
                if (b.Position.Y + b.Origin.Y > ymax) ymax = b.Position.Y + b.Origin.Y;
            }

            root = BuildElement(true, allBrushes, xmin, xmax, ymin, ymax);
        }

        public int BrushCount
        {
            get { return allBrushes.Count; }
        }

        public IList<Brush> Brushes
        {
            // Returns the live list, not a copy; its order defines each brush's LayerID.
            get { return allBrushes; }
        }

        public Brush GetBrush(int index)
        {
            // index is the brush's LayerID.
            return allBrushes[index];
        }

        private void Remove(BrushTreeElement element, Brush brush)
        {
            if (element is BrushTreeLeaf)
            {
                BrushTreeLeaf leaf = element as BrushTreeLeaf;
                leaf.brushes.Remove(brush);
            }
            else
            {
                BrushTreeNode node = element as BrushTreeNode;

                float startPt = (node.xAxis) ? (brush.Position.X - brush.Origin.X) : (brush.Position.Y - brush.Origin.Y);
                float endPt = (node.xAxis) ? (brush.Position.X + brush.Origin.X) : (brush.Position.Y + brush.Origin.Y);

                // A brush straddling the split is removed from both sides, matching how MakeSplit
                // placed it.
                if (startPt < node.split) Remove(node.leftChild, brush);
                if (endPt > node.split) Remove(node.rightChild, brush);
            }
        }
        
        /// <summary>
        /// Tests the child holding the ray start first. The far child is tested only if the ray
        /// heads toward the split, reaches it within maxT, and hit nothing on the near side before
        /// reaching it; a brush straddling the split can be hit beyond it, so the nearer hit wins.
        /// </summary>
        private bool Intersect(BrushTreeElement element, Vector2 pos, Vector2 dir, CollisionCategories categories, float maxT, out Brush intersected, out float tValue)
        {
            // Defaults report a miss, so a recursive call that finds nothing leaves the caller's
            // best hit unchanged.
            intersected = null;
            tValue = float.PositiveInfinity;

            if (element is BrushTreeLeaf)
            {
                BrushTreeLeaf leaf = element as BrushTreeLeaf;

                return Intersect(leaf.brushes, pos, dir, categories, maxT, out intersected, out tValue);
            }
            else
            {
                BrushTreeNode node = element as BrushTreeNode;

                float currentPosition = (node.xAxis) ? pos.X : pos.Y;
                float deltaPosition = (node.xAxis) ? dir.X : dir.Y;

                // The near child is the side holding the ray's start; a start exactly on the split
                // counts as the right side.
                if (currentPosition < node.split)
                {
                    Intersect(node.leftChild, pos, dir, categories, maxT, out intersected, out tValue);
                }
                else
                {
                    Intersect(node.rightChild, pos, dir, categories, maxT, out intersected, out tValue);
                }

                // The far side can't be reached if the ray is parallel to the split or is moving
                // away from it. A start exactly on the split gives Math.Sign zero, so the far side
                // is still considered.
                bool ignoreFarSide = (deltaPosition == 0.0f) || (Math.Sign(currentPosition - node.split) == Math.Sign(deltaPosition));
                // Ray parameter where the ray crosses the split. Example: pos.X 100, split 300 and
                // dir.X 2 give splitT 100; a near-side hit at t 150 still lets the far side be
                // tested, and a far hit at t 120 then replaces it.
                float splitT = (node.split - currentPosition) / deltaPosition;
                ignoreFarSide |= splitT > maxT;

                if (!ignoreFarSide && (intersected == null || tValue > splitT))
                {
                    Brush farBrush;
                    float farT;
                    if (currentPosition < node.split)
                    {
                        Intersect(node.rightChild, pos, dir, categories, maxT, out farBrush, out farT);
                    }
                    else
                    {
                        Intersect(node.leftChild, pos, dir, categories, maxT, out farBrush, out farT);
                    }
                    if (farT < tValue)
                    {
                        intersected = farBrush;
                        tValue = farT;
                    }
                }

                return intersected != null;
            }
        }

        private bool Intersect(List<Brush> brushes, Vector2 pos, Vector2 dir, CollisionCategories categories, float maxT,
            out Brush intersected, out float tValue)
        {
            tValue = float.PositiveInfinity;
            intersected = null;

            foreach (Brush b in brushes)
            {
                // Brushes without ray-trace geometry, or whose categories share no bit with the
                // requested ones, are never hit.
                if (b.RayTraceGeom == null || ((b.RayTraceGeom.CollisionCategories & categories) == 0)) continue;

                float txmin, txmax;

                // Slab test: entry and exit t for the X slab. Division is skipped when the offset
                // is zero, so a ray with dir.X zero starting on that edge yields 0 instead of NaN.
                // A nonzero offset over a zero dir.X gives an infinity, so a parallel ray inside
                // the slab spans every t.
                txmin = b.Position.X - b.Origin.X - pos.X;
                if (txmin != 0) txmin /= dir.X;

                txmax = b.Position.X + b.Origin.X - pos.X;
                if (txmax != 0) txmax /= dir.X;

                // Swap so min is entry and max is exit, whichever way dir.X points.
                if (txmin > txmax)
                {
                    float temp = txmin;
                    txmin = txmax;
                    txmax = temp;
                }

                // The whole slab lies behind the ray start.
                if (txmax < 0) continue;

                float tymin, tymax;

                tymin = b.Position.Y - b.Origin.Y - pos.Y;
                if (tymin != 0) tymin /= dir.Y;

                tymax = b.Position.Y + b.Origin.Y - pos.Y;
                if (tymax != 0) tymax /= dir.Y;

                if (tymin > tymax)
                {
                    float temp = tymin;
                    tymin = tymax;
                    tymax = temp;
                }

                if (tymax < 0) continue;

                // The ray is inside the box only where both slabs overlap: from the latest entry
                // to the earliest exit. Example: pos (0,0), dir (1,0) and a box centred at (10,0)
                // with Origin (2,2): X gives 8 to 12, Y gives minus to plus infinity, so the hit
                // is at t 8.
                float finaltmin = Math.Max(txmin, tymin);
                float finaltmax = Math.Min(txmax, tymax);

                // Rejects a box entered later than the best hit so far, entered beyond maxT, or
                // missed because the slabs don't overlap; an equal entry t replaces the earlier
                // brush.
                if (finaltmin > tValue || finaltmin > maxT || finaltmin > finaltmax) continue;

                // A ray starting inside the box reports t 0, and no hit can be nearer, so the scan
                // stops.
                tValue = Math.Max(finaltmin, 0);
                intersected = b;

                if (tValue == 0)
                {
                    break;
                }
            }

            return intersected != null;
        }


        private void GetBrushesWithinBox(BrushTreeElement element, Vector2 pos, Vector2 size, List<Brush> brushes)
        {
            if (element is BrushTreeLeaf)
            {
                BrushTreeLeaf leaf = element as BrushTreeLeaf;

                foreach (Brush b in leaf.brushes)
                {
                    if (!setTester.ContainsKey(b))
                    {
                        brushes.Add(b);
                        setTester.Add(b, b);
                    }
                }
            }
            else
            {
                BrushTreeNode node = element as BrushTreeNode;
                
                // The query box's extent on this node's axis; a range touching the split (<= and
                // >=) visits both children.
                float minval = (node.xAxis) ? (pos.X - size.X / 2) : (pos.Y - size.Y / 2);
                float maxval = (node.xAxis) ? (pos.X + size.X / 2) : (pos.Y + size.Y / 2);
                
                if (minval <= node.split) GetBrushesWithinBox(node.leftChild, pos, size, brushes);
                if (maxval >= node.split) GetBrushesWithinBox(node.rightChild, pos, size, brushes);
            }
        }

        private BrushTreeElement BuildElement(bool xAxis, List<Brush> brushes, float xmin, float xmax, float ymin, float ymax)
        {
            if (brushes.Count < MIN_ELEMENTS) return MakeLeaf(brushes);

            float min = (xAxis) ? xmin : ymin;
            float max = (xAxis) ? xmax : ymax;

            float bestVal = float.NaN;
            // The starting cost is testing every brush linearly, so a candidate split must beat it
            // to be chosen.
            float bestCost = brushes.Count;

            // A range wider than half the native screen height is split at its midpoint even if no
            // candidate beats the linear cost; a cheaper candidate still replaces the midpoint.
            if (max - min > Resolution.Native.ScreenHeight/2)
            {
                bestVal = (min + max)/2;
            }

            for (int i = 0; i < TEST_SPLITS; i++)
            {
                // Candidates divide the range into TEST_SPLITS + 1 equal parts; for min 0 and max
                // 1100 they are 100, 200, up to 1000.
                float testVal = min + (i + 1) * (max - min) / (TEST_SPLITS + 1);
                float testCost = CalculateCostOfSplit(testVal, xAxis, min, max, brushes);
                if (testCost < bestCost)
                {
                    bestCost = testCost;
                    bestVal = testVal;
                }
            }

            // NaN means there was no forced midpoint and no candidate cheaper than the linear
            // scan.
            if (float.IsNaN(bestVal)) return MakeLeaf(brushes);

            return MakeSplit(bestVal, xAxis, xmin, xmax, ymin, ymax, brushes);
        }


        private BrushTreeLeaf MakeLeaf(List<Brush> brushes)
        {
            BrushTreeLeaf leaf = new BrushTreeLeaf();
            leaf.brushes = new List<Brush>(brushes);
            return leaf;
        }

        private BrushTreeNode MakeSplit(float split, bool xAxis, float xmin, float xmax, float ymin, float ymax, List<Brush> brushes)
        {
            BrushTreeNode node = new BrushTreeNode();
            node.split = split;
            node.xAxis = xAxis;
            
            List<Brush> left = new List<Brush>();
            List<Brush> right = new List<Brush>();

            foreach (Brush b in brushes)
            {
                float startPt = (xAxis) ? (b.Position.X - b.Origin.X) : (b.Position.Y - b.Origin.Y);
                float endPt = (xAxis) ? (b.Position.X + b.Origin.X) : (b.Position.Y + b.Origin.Y);

                // A brush straddling split goes into both lists; one ending exactly at split goes
                // only left.
                if (startPt < split) left.Add(b);
                if (endPt > split) right.Add(b);
            }

            if (xAxis)
            {
                // Children switch to the other axis and get this node's range clipped at split.
                node.leftChild = BuildElement(false, left, xmin, split, ymin, ymax);
                node.rightChild = BuildElement(false, right, split, xmax, ymin, ymax);
            }
            else
            {
                node.leftChild = BuildElement(true, left, xmin, xmax, ymin, split);
                node.rightChild = BuildElement(true, right, xmin, xmax, split, ymax);
            }

            return node;
        }

        private float CalculateCostOfSplit(float split, bool xAxis, float min, float max, List<Brush> brushes)
        {
            // Each side's share of the range estimates the chance that a query lands there.
            float lProb = (split - min) / (max - min);
            float rProb = (max - split) / (max - min);

            int leftCost = 0;
            int rightCost = 0;

            foreach (Brush b in brushes)
            {
                float startPt = (xAxis) ? (b.Position.X - b.Origin.X) : (b.Position.Y - b.Origin.Y);
                float endPt = (xAxis) ? (b.Position.X + b.Origin.X) : (b.Position.Y + b.Origin.Y);

                if (startPt < split) leftCost++;
                if (endPt > split) rightCost++;
            }

            // Example: 100 brushes over 0 to 1100, split at 500, with 50 starting left of it and
            // 55 ending right of it: 5 + 0.4545*50 + 0.5455*55 ≈ 57.7, below the starting cost of
            // 100.
            return COST_OF_TRAVERSAL + (lProb * leftCost * COST_OF_BRUSH) + (rProb * rightCost * COST_OF_BRUSH);
        }
    }
}
