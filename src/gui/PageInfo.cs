using System.Collections.Generic;

namespace solitaire.gui
{
    /// <summary>
    /// Page kinds. The Gui and the PageRenderer name some of them differently; the aliases join the two names.
    /// </summary>
    enum PageType
    {
        menu,
        logo,
        title,
        game,
        message,
        results,
        results2,
        unlock,
        info,
        controls,
        list,
        sliders,
        fileBrowser,
        fadeOut,
        tutorial,
        tutorialMessage,
        nagScreen,
        saveFailed,
        blankOut,
        debugMenu,
        indirect,
        callSubroutine,
        begnLiveSignIn,
        exit,
        multiListing = list,
        optionsEditor = sliders,
        selectDisplay = fileBrowser,
        tutorialComputerPlay = fadeOut,
        visitor = tutorial,
        purchasePrompt = nagScreen,
        tutorialSimulation = tutorialMessage,
        liveErrorMessage = saveFailed,
        signInPrompt = message,
        waitForLiveSignIn = blankOut
    }

    /// <summary> A page of the gui, as the content file gui\gui describes it. </summary>
    class PageInfo
    {
        public string id = "";
        public PageType type;
        public List<string> links = new List<string>();
        public int currentItem;
        public string next = "";
        public string prev = "";
        public string message = "";
        public List<string> entryActions = new List<string>();
        public List<string> exitActions = new List<string>();
    }
}
