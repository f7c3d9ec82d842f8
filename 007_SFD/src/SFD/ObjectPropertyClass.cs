/*
 * Special kinds of object property, such as target objects, custom handling or multiline text.
 */
namespace SFD
{
    public enum ObjectPropertyClass
    {
        None,
        TargetObjectData,
        TargetObjectDataMultiple,
        CustomHandling,
        MultilineText
    }
}
