/*
 * How an object property appears: visible, visible with filter, or hidden.
 */
namespace SFD
{
    public enum ObjectPropertyAppearance
    {
        Visible,
        VisibleWithFilter,
        Hidden
    }
}
