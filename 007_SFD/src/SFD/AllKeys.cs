namespace SFD
{
    /// <summary>
    /// Virtual keys named by their role in older player code: Enter is the key held for slow, precise aiming (walk).
    /// </summary>
    public static class AllKeys
    {
        public const int Enter = VIRTUAL_KEY.K_WALKING;
    }
}
