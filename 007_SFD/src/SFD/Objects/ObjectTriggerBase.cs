/*
 * Wraps the ObjectData script bridge in a trigger script bridge, which derived triggers can wrap
 * again in their own bridges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using SFDGameScriptInterface;

namespace SFD.Objects
{
    public abstract class ObjectTriggerBase : ObjectTriggerBaseHelper
    {
        public ObjectTriggerBase(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectTriggerBaseScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
        }
    }
}
