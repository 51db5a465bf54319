/*
 * Groups the spatial footprints of the undo history into clustered regions, so that a touch point
 * can be matched to a hit region or to the nearest one. MakeRegions rebuilds the whole set from
 * every operation in the history, and AddRegion folds one new region into the existing set. Both
 * pad each footprint by INFLATE_FACTOR and pass the result through a merge step that keeps
 * unioning intersecting regions until no two of them overlap. The rectangle path works on bounding
 * boxes and turns the merged rectangles into four-corner polygons, while the polygon path works on
 * convex hulls. All lookups read the shared _currentRegions collection, and the nearest and
 * distance lookups first rebuild it in rectangle mode when RecalcRegions is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using InputFramework.MultiUserControls.Utilities;
using System.Windows;

namespace Qualadex.UndoRedo.Regioning
{
    /// <summary>
    /// This Clustering is analogous to getting nearest region, but it does the re-clustering on the fly, whenever region must be re-
    /// calculated.
    /// </summary>
    public class HistoryRegionClustering
    {
        /// <summary>
        /// Padding applied to every footprint before merging. In rectangle mode, Rect.Inflate adds
        /// it to each side, so every box grows by 80 in width and height. Because it is a public
        /// static field, changing it affects all instances.
        /// </summary>
        public static double INFLATE_FACTOR = 40;

        private InputFramework.MultiUserControls.AnyUndo.History _history;
        private ObservableCollection<PolygonRegion> _currentRegions = new ObservableCollection<PolygonRegion>();
        /// <summary>
        /// When set, the next GetNearestRegion or GetRegionDistances call rebuilds the regions in
        /// rectangle mode and then clears this flag.
        /// </summary>
        private bool _recalcRegions = false;

        public HistoryRegionClustering(HistoryManager historyManager)
        {
            _history = historyManager.History;
        }

        public ObservableCollection<PolygonRegion> Regions
        {
            get { return _currentRegions; }
        }

        public bool RecalcRegions
        {
            get { return _recalcRegions; }
            set { _recalcRegions = value; }
        }

        /// <summary>
        /// Re-clusters the current regions together with one new region instead of rebuilding from
        /// the history. The polygonRegions flag chooses between hull-based merging and merging on
        /// bounding boxes.
        /// </summary>
        public void AddRegion(PolygonRegion region, bool polygonRegions)
        {
            if (polygonRegions)
            {
                var theMap = new Dictionary<PolygonRegion, bool>();

                foreach (var cregion in _currentRegions)
                {
                    theMap.Add(cregion, true);
                }

                // The new region is offset in place, so the caller's instance is changed.
                region.RoundOffset(INFLATE_FACTOR);

                if (!theMap.ContainsKey(region))
                {
                    theMap.Add(region, true);
                }

                // The current regions take part in the merge, so a new region that overlaps
                // several existing clusters can fuse them into one.
                var regions = MakePolygonRegions(theMap);
                _currentRegions.Clear();
                AddRange(regions);
            }
            else
            {
                var theMap = new Dictionary<Rect, bool>();

                foreach (var cregion in _currentRegions)
                {
                    theMap.Add(cregion.Bounds, true);
                }

                Rect newRegionRect = region.Bounds;
                // Rect is a value type, so inflating this copy leaves the region's own bounds
                // unchanged.
                newRegionRect.Inflate(INFLATE_FACTOR, INFLATE_FACTOR);

                if (!theMap.ContainsKey(newRegionRect))
                {
                    theMap.Add(newRegionRect, true);
                }

                _currentRegions.Clear();

                foreach (var newRegion in MakeRectRegions(theMap))
                {
                    // Merged rectangles whose width is infinite or NaN, such as Rect.Empty with
                    // its negative-infinity width, are not turned into regions.
                    if (!double.IsInfinity(newRegion.Width) && !double.IsNaN(newRegion.Width))
                    {
                        var polygonRegion = new PolygonRegion(newRegion);
                        _currentRegions.Add(polygonRegion);
                    }
                }
            }
            
        }

        /// <summary>
        /// Discards the current regions and rebuilds them from every operation in the history. It
        /// returns a separate list, so the caller's copy does not follow later changes to Regions.
        /// </summary>
        public List<PolygonRegion> MakeRegions(bool polygonRegions)
        {
            _currentRegions.Clear();
            if (polygonRegions)
            {
                var theMap = new Dictionary<PolygonRegion, bool>();
                foreach (var operation in _history.OperationHistory)
                {
                    var cRegion = operation.GetConvexHull();
                    cRegion.RoundOffset(INFLATE_FACTOR);
                    if (!theMap.ContainsKey(cRegion))
                    {
                        theMap.Add(cRegion, true);
                    }
                }
                var clusteredRegions = MakePolygonRegions(theMap);
                AddRange(clusteredRegions);
            }
            else
            {
                var theMap = new Dictionary<Rect, bool>();
                foreach (var operation in _history.OperationHistory)
                {
                    Rect cRect = operation.GetBounds();
                    // Operations that report no bounds are skipped because they have no area to
                    // cluster.
                    if (cRect != Rect.Empty)
                    {
                        // Example: bounds at (100,100) with size 10x10 become (60,60) with size
                        // 90x90, so strokes up to 80 apart end up overlapping and get merged.
                        cRect.Inflate(INFLATE_FACTOR, INFLATE_FACTOR);
                        if (!theMap.ContainsKey(cRect))
                            theMap.Add(cRect, true);
                    }
                }

                foreach (var newRegion in MakeRectRegions(theMap))
                {
                    // The corners are listed in order around the rectangle (top-left, top-right,
                    // bottom-right, bottom-left), so the polygon outline does not cross itself.
                    var polygonRegion = new PolygonRegion(new Point[] {
                        newRegion.TopLeft,
                        newRegion.TopRight,
                        newRegion.BottomRight,
                        newRegion.BottomLeft
                    });
                    _currentRegions.Add(polygonRegion);
                }
            }

            return _currentRegions.ToList();
        }

        /// <summary>
        /// Uses the regions as they stand and never rebuilds them, even when RecalcRegions is set.
        /// </summary>
        public List<PolygonRegion> GetHittedRegions(Point p)
        {
            var hitRegions = new List<PolygonRegion>();
            foreach (var region in _currentRegions)
            {
                if (region.Inside(p))
                {
                    hitRegions.Add(region);
                }
            }
            return hitRegions;
        }

        public PolygonRegion GetNearestRegion(Point p)
        {
            // The rebuild always uses rectangle mode, whichever mode filled the regions before.
            if (_recalcRegions || _currentRegions == null)
            {
                MakeRegions(false);
                _recalcRegions = false;
            }

            // An empty region acts as the "none found yet" marker. If no regions exist, this empty
            // instance is what the method returns.
            var theIndex = new PolygonRegion();
            var minDistance = double.MaxValue;
            foreach (var region in _currentRegions)
            {
                // The first region is taken without comparison and sets the starting minimum.
                // After that, only a strictly smaller distance replaces it, so on a tie the
                // earlier region wins.
                if (theIndex == null || theIndex.Points.Count == 0)
                {
                    theIndex = region;
                    minDistance = theIndex.MinimalDistance2(p, 3);
                }
                else
                {
                    var cDistance = region.MinimalDistance2(p, 3);
                    if (cDistance < minDistance)
                    {
                        theIndex = region;
                        minDistance = cDistance;
                    }
                }
            }
            return theIndex;
        }

        /// <summary>
        /// Returns a dictionary where key = region, and value = distance (could be used to measure the distance of the current touch
        /// point to the current regions, could be used to calculate the best output area, e.g. AudioControl)
        /// </summary>
        public Dictionary<PolygonRegion, double> GetRegionDistances(Point p)
        {
            var distances = new Dictionary<PolygonRegion, double>();

            if (_recalcRegions || _currentRegions == null)
            {
                MakeRegions(false);
                _recalcRegions = false;
            }

            // With no regions, an empty dictionary is returned rather than an empty result from
            // GetDistances.
            if (_currentRegions.Count == 0)
            {
                return distances;
            }

            return GetDistances(p);
        }

        /// <summary>
        /// Each entry's value marks whether the region is still live. A merged region is set to
        /// false, and its union is added as live. Since unions are added to the same dictionary
        /// during the loop, regions.Count grows and later pairs in the same pass also compare
        /// against the new unions.
        /// </summary>
        private List<PolygonRegion> MakePolygonRegions(Dictionary<PolygonRegion,bool> regions)
        {
            var cCount = regions.Count;

            for (int i = 0; i < regions.Count-1; i++)
            {
                for (int j = i+1; j < regions.Count; j++)
                {
                    // A pair is merged only when both regions are still live. A region that has
                    // already been absorbed into a union is therefore not merged a second time in
                    // this pass.
                    if (regions.ElementAt(i).Key.IntersectsWith(regions.ElementAt(j).Key))
                    {
                        if (regions.ElementAt(i).Value)
                        {
                            if (regions.ElementAt(j).Value)
                            {
                                var newRegion = regions.ElementAt(i).Key.ExplicitUnion(regions.ElementAt(j).Key);
                                regions[regions.ElementAt(i).Key] = false;
                                regions[regions.ElementAt(j).Key] = false;
                                // If the union equals a region that is already present, that entry
                                // is marked live again instead of being added twice. This keeps a
                                // region that contains its partner.
                                if (!regions.ContainsKey(newRegion))
                                {
                                    regions.Add(newRegion, true);
                                }
                                else
                                {
                                    regions[newRegion] = true;
                                }
                            }
                        }
                    }
                }
            }

            
            // Dead entries are collected first and removed afterwards, because the dictionary
            // cannot be changed while it is being enumerated.
            var tempMap = new List<PolygonRegion>();
            foreach (var entry in regions)
            {
                if (!entry.Value)
                {
                    tempMap.Add(entry.Key);
                }
            }
            foreach (var entry in tempMap)
            {
                regions.Remove(entry);
            }
            

            // repeat until the count of regions doesn't change, so all overlapping regions are unioned.
            if (cCount != regions.Count)
            {
                // Every merge removes two entries and adds at most one, so the count drops
                // whenever anything merged, and the recursion stops once a pass finds no
                // overlapping pair. Example: A(0,0,100,100), B(50,50,100,100) and C(300,0,10,10)
                // reduce to the union (0,0,150,150) plus C. The count falls from 3 to 2, and the
                // next pass finds nothing left to merge.
                return MakePolygonRegions(regions);
            }
            else
            {
                return regions.Keys.ToList();
            }
            
        }

        /// <summary>
        /// This is the same merge-until-stable procedure as MakePolygonRegions, applied to
        /// axis-aligned bounding rectangles.
        /// </summary>
        private List<Rect> MakeRectRegions(Dictionary<Rect,bool> regions)
        {
            var cCount = regions.Count;

            for (int i = 0; i < regions.Count - 1; i++)
            {
                for (int j = i+1; j < regions.Count; j++)
                {
                    var region1 = regions.ElementAt(i);
                    var rect1 = region1.Key;
                    if (rect1.IntersectsWith(regions.ElementAt(j).Key))
                    {
                        if (regions.ElementAt(i).Value)
                        {
                            if (regions.ElementAt(j).Value)
                            {
                                // Rect is a struct, so Union below changes only this copy and
                                // never the dictionary key it was read from.
                                var newRegion = regions.ElementAt(i).Key;
                                newRegion.Union(regions.ElementAt(j).Key);
                                regions[regions.ElementAt(i).Key] = false;
                                regions[regions.ElementAt(j).Key] = false;
                                if (!regions.ContainsKey(newRegion))
                                {
                                    regions.Add(newRegion, true);
                                }
                                else
                                {
                                    regions[newRegion] = true;
                                }
                            }
                        }
                    }
                }
            }

            var tempMap = new List<Rect>();
            foreach (var entry in regions)
            {
                if (!entry.Value)
                {
                    tempMap.Add(entry.Key);
                }
            }
            foreach (var entry in tempMap)
            {
                regions.Remove(entry);
            }

            // repeat until the count of regions doesn't change, so all overlapping regions are unioned.
            if (cCount != regions.Count)
            {
                return MakeRectRegions(regions);
            }
            else
            {
                return regions.Keys.ToList();
            }


        }

        private void AddRange(List<PolygonRegion> regions)
        {
            foreach (var region in regions)
            {
                _currentRegions.Add(region);
            }
        }

        #region Distance Calculations
        private Dictionary<PolygonRegion,double> GetDistances(Point p)
        {
            var distances = new Dictionary<PolygonRegion, double>();

            // Approximative centers which are faster to calculate than exact polygon centers.

            foreach (var region in _currentRegions)
            {
                // Uses the squared length, which skips the square root but keeps the same ordering
                // as the true distance.
                var distVec = region.Center - p;
                distances.Add(region, distVec.LengthSquared);
            }

            return distances;
        }
        #endregion

    }

}
