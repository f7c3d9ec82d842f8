/*
 * Items for combo boxes that display the result of ToString: one kind holds a map order category
 * and the other holds a map.
 */
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    public abstract class SFDComboBoxItem
    {
        public class MapOrderItem : SFDComboBoxItem
        {
            public MapRotationInfo.MapOrderCategoryType MapOrderCategory;
            public MapOrderItem(MapRotationInfo.MapOrderCategoryType mapOrder)
            { 
                this.MapOrderCategory = mapOrder;
            }

            public override string ToString()   
            {
                return MapRotationInfo.GetMapOrderCategoryTypeText(this.MapOrderCategory);
            
            }
        }

        public class MapInfoItem : SFDComboBoxItem
        {
            public MapInfo MapInfo;

            public bool IsCustom;
            public bool IsSeparator;
            public MapInfoItem(MapInfo mapInfo)
            {
                this.MapInfo = mapInfo;
                // A null map turns the entry into a separator shown as "---". A separator is never
                // custom, and any map that is not official counts as custom.
                this.IsSeparator = this.MapInfo == null;
                this.IsCustom = this.MapInfo != null ? !this.MapInfo.IsOfficial : false;
            }
     
            public override string ToString()
            {
                if (this.IsSeparator)
                {
                    return "---";
                }
                else
                {
                    return this.MapInfo.Name;
                }
            }
        }
    }
}
