/*
 * Two genders, with Male as the zero default.
 */
namespace SFDGameScriptInterface
{
    public enum Gender
    {
        Male,
        Female
    }
}
