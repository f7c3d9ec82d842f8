/*
 * Severity of a MessageStack notice; selects its color and console type.
 */
namespace SFD
{
    public enum MessageStackType
    {
        Information,
        Warning,
        Error
    }
}
