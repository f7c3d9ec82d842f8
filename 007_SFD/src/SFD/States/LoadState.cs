namespace SFD.States
{
    /// <summary>
    /// Whether a state is being loaded, and which one
    /// </summary>
    public struct LoadState
    {
        public bool Active { get; set; }
        /// <summary>
        /// LoadState is a struct, so an assigned copy doesn't see later changes. Load takes it by
        /// ref for this reason.
        /// </summary>
        public State Section { get; set; }
    }
}
