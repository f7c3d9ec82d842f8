/*
 * Object-tracking hooks with empty bodies; because they are marked Conditional("DEBUG"), calls to
 * them are removed entirely from builds without the DEBUG symbol.
 */
using System.Diagnostics;

namespace SFD
{
    public static class SFDDebug
    {
        [Conditional("DEBUG")]
        public static void Increment(System.Type type)
        {
        }

        [Conditional("DEBUG")]
        public static void Decrement(System.Type type)
        {
        }

        [Conditional("DEBUG")]
        public static void Born(System.Type type)
        {
        }

        [Conditional("DEBUG")]
        public static void Killed(System.Type type)
        {
        }
    }
}
