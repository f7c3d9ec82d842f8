/*
 * Holds the map rotation settings: whether rotation is on, how many fights pass between rotations,
 * and a shuffled map order filtered by category. UpdateMapRotation clamps and applies new
 * settings, reports whether anything changed, and reshuffles the order when the category changes
 * or the order is empty. GetMaps reads a wrapping window of that order without repeating maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFD
{
    /// <summary>
    /// Represents a settings wrapper for map rotations
    /// </summary>
    public class MapRotationInfo
    {
        /// <summary>
        /// Represents the type of maps present in the map order
        /// </summary>
        public enum MapOrderCategoryType
        {
            /// <summary>
            /// Only maps with IsOfficial set.
            /// </summary>
            Official,
            /// <summary>
            /// Only maps without IsOfficial set.
            /// </summary>
            Custom,
            /// <summary>
            /// Every map that is not a template.
            /// </summary>
            All
        }

        /// <summary>
        /// Gets a boolean value if map rotation should be enabled
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Gets the map rotation interval in fights (0-100)
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// Gets the number of rounds left until map rotation occurs
        /// </summary>
        public int IntervalFightsLeft { get; set; }
        /// <summary>
        /// Gets the map order
        /// </summary>
        public List<MapInfo> MapOrder { get; set; }

        /// <summary>
        /// Returns up to count maps from MapOrder, starting at startIndex and wrapping to the
        /// start, and stops early once it comes back round, so no map appears twice; e.g. with 5
        /// maps and start 3, count 4 gives indices 3, 4, 0, 1, while count 10 gives 3, 4, 0, 1, 2.
        /// </summary>
        public List<MapInfo> GetMaps(int startIndex, int count)
        {
            List<MapInfo> mapList = new List<MapInfo>();

            if (this.MapOrder != null && this.MapOrder.Count > 0)
            {
                // A start index outside the list falls back to 0 instead of failing.
                if (startIndex < 0)
                    startIndex = 0;

                if (startIndex >= this.MapOrder.Count)
                    startIndex = 0;

                int j = startIndex;
                // A count of 0 or less returns an empty list.
                for (int i = count; i > 0; i--)
                {
                    mapList.Add(this.MapOrder[j]);
                    j++;

                    if (this.MapOrder.Count == j)
                        j = 0;

                    if (j == startIndex)
                        break;
                }
            }

            return mapList;
        }

        /// <summary>
        /// Gets the type of maps present in the map order
        /// </summary>
        public MapOrderCategoryType MapOrderCategory { get; set; }
        /// <summary>
        /// Get the index of the current map in the rotation
        /// </summary>
        public int CurrentMapOrderIndex { get; set; }

        #region Methods
        /// <summary>
        /// Creates a new instance of the MapRotationInfo
        /// </summary>
        public MapRotationInfo()
        {
            this.MapOrderCategory = MapOrderCategoryType.Official;
            this.Active = false;
            this.Interval = 1;
            this.IntervalFightsLeft = 0;
            this.MapOrder = new List<MapInfo>();
            this.CurrentMapOrderIndex = -1;
        }

        /// <summary>
        /// Updates map rotation
        /// </summary>
        public bool UpdateMapRotation(
            bool active, 
            int interval, 
            MapOrderCategoryType mapOrderCategory,
            bool forceUpdateFightsLeft)
        {
            if (interval < 0)
            {
                interval = 0;
            }
            else if (interval > 100)
            {
                interval = 100;
            }

            // The value passed in for forceUpdateFightsLeft is replaced here: it is true only when
            // rotation is being switched on, so the countdown restarts at the interval.
            forceUpdateFightsLeft = (this.Active == active) ? false : active;

            // Computed before any assignment, so it compares the old values with the new ones.
            bool changed =
                 this.Active != active ||
                 this.Interval != interval ||
                 this.MapOrderCategory != mapOrderCategory ||
                 (forceUpdateFightsLeft && this.IntervalFightsLeft != interval);

            this.Active = active;
            // A new interval also restarts the countdown, e.g. changing interval 3 to 5 sets
            // IntervalFightsLeft to 5.
            if (this.Interval != interval)
            {
                this.Interval = interval;
                this.IntervalFightsLeft = interval;
            }
            if (forceUpdateFightsLeft)
            {
                this.IntervalFightsLeft = interval;
            }


            // Reshuffles on a category change, and also when the order is empty, for example right
            // after construction.
            if (this.MapOrderCategory != mapOrderCategory || this.MapOrder.Count == 0)
            {
                this.MapOrderCategory = mapOrderCategory;
                this.RandomizeMapOrder();
            }

            return changed;
        }

        /// <summary>
        /// Generates a new shuffled map order
        /// </summary>
        public void RandomizeMapOrder()
        {
            // The order is rebuilt from MapHandler.MapList each time, so maps added to that list
            // since the last shuffle are picked up.
            this.MapOrder.Clear();

            if (MapHandler.MapList == null)
            {
                // With no map list, the order stays empty and CurrentMapOrderIndex is left
                // unchanged.
                return;
            }

            foreach (MapInfo mapInfo in MapHandler.MapList)
            {
                //Skip templates
                if (mapInfo.IsTemplate)
                {
                    continue;
                }

                switch (this.MapOrderCategory)
                {
                    case MapOrderCategoryType.All:
                        this.MapOrder.Add(mapInfo);
                        break;
                    case MapOrderCategoryType.Official:
                        if (mapInfo.IsOfficial)
                        {
                            this.MapOrder.Add(mapInfo);
                        }
                        break;
                    case MapOrderCategoryType.Custom:
                        if (!mapInfo.IsOfficial)
                        {
                            this.MapOrder.Add(mapInfo);
                        }
                        break;
                }
            }

            if (this.MapOrder.Count > 0)
            {
                // The shuffled result is assigned back to MapOrder.
                this.MapOrder = Constants.RANDOM.RandomizeList(this.MapOrder);
            }

            // Set to 0 even when the filter left the order empty, unlike the -1 the constructor
            // sets.
            this.CurrentMapOrderIndex = 0;
        }

        public static string GetMapOrderCategoryTypeText(MapOrderCategoryType mapOrderCategory)
        {
            switch (mapOrderCategory)
            {
                case MapOrderCategoryType.Official:
                    return LanguageHelper.GetText("menu.hostGame.mapRotationMapsType.official");
                case MapOrderCategoryType.Custom:
                    return LanguageHelper.GetText("menu.hostGame.mapRotationMapsType.custom");
                case MapOrderCategoryType.All:
                    return LanguageHelper.GetText("menu.hostGame.mapRotationMapsType.all");
            }
            // Values outside the three known categories fall back to the enum's name.
            return mapOrderCategory.ToString();
        }
        #endregion
    }
}
