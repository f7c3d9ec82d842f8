/*
 * Two length kinds for a distance joint: fixed or elastic.
 */
namespace SFDGameScriptInterface
{
    public enum DistanceJointLengthType
    {
        Fixed,
        Elastic
    }
}
