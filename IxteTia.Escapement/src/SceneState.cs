namespace IxteTia.Escapement
{
    /// <summary>
    /// Entering and Exiting are aliases with the same values as TransitionOn and TransitionOff.
    /// </summary>
    public enum SceneState
    {
        Idle, // not yet updated (a new scene's first state)
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
        Loaded,
        Entering = TransitionOn,
        Exiting = TransitionOff,
    }
}
