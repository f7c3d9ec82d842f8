/*
 * How another version compares with this one, or Unknown.
 */
namespace SFD
{
    public enum VersionDifference
    {
        Unknown,
        Same,
        Older,
        Newer
    }
}
