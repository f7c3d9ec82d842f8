namespace SFDGameScriptInterface
{
    /// <remarks>
    /// The names of the DJ values are the texture names of the lines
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
