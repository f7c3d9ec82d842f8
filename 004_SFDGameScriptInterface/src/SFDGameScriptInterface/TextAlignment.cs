/*
 * Three horizontal text alignments: left, middle, right.
 */
namespace SFDGameScriptInterface
{
    public enum TextAlignment
    {
        Left,
        Middle,
        Right
    }
}
