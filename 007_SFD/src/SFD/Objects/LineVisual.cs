namespace SFD.Objects
{
    /// <remarks>
    /// Values as SFDGameScriptInterface.LineVisual; the names of the DJ values are the texture names of the lines
    /// </remarks>
    public enum LineVisual
    {
        None,
        NoLine,
        Thin,
        DJRope,
        DJCarnivalLights,
        DJElevatorWire,
        DJWire,
        DJSteelWire,
        DJChain,
        DJVine,
        DJRail,
        DJWireBlack
    }
}
