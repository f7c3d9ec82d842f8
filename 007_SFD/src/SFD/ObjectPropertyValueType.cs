/*
 * The four value types an object property can hold, with fixed numbers 0 to 3.
 */
namespace SFD
{
    public enum ObjectPropertyValueType
    {
        String = 0,
        Float = 1,
        Int = 2,
        Bool = 3
    }
}
