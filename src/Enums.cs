namespace solitaire
{
    /// <summary> Layout sets; none and attract are the keys LayoutLibrary adds itself, the others name the layout files. </summary>
    enum GameMode
    {
        none = 0,
        attract = 1,
        tutorial,
        puzzle,
        expert
    }

    /// <summary> Control functions carried by events. </summary>
    enum Func
    {
        none,
        signal,
        cursor,
        move,
        accept,
        cancel,
        xbutton,
        pause,
        quit,
        debug,
        controllerEnters,
        controllerLeaves,
        controllerOut = controllerLeaves
    }

    /// <summary> Flags tell us about events: a direction, or the signal raised. </summary>
    enum Flag
    {
        none,
        up,
        down,
        left,
        right,
        advance
    }

    /// <summary> Values of the "MusicType" audio variable beyond the board indices. </summary>
    enum MusicType
    {
        title = 8,
        menu,
        results,
        unlock
    }

    enum HAlignment
    {
        left,
        centre,
        right
    }

    enum VAlignment
    {
        top,
        middle,
        bottom
    }
}
