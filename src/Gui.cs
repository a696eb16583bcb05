/*
 * Runs a menu system defined by page data, as a state machine: pages carry links, optional guards
 * written as "Name[guard]", and named entry and exit actions that this class interprets. Update
 * polls the active controllers into an event queue and handles timed pages, sign-in pages and
 * storage loss. It then feeds each event to processEvent, which moves the cursor or calls
 * goToPage. goToPage resolves guards and the special targets back, back2 and return, records
 * history, and calls enterPage, which runs exit and then entry actions and may chain straight on
 * to another page. Subroutine pages keep the caller's history on a stack and start a fresh one
 * until a return target restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using PageInfo = solitaire.gui.PageInfo;
using PageType = solitaire.gui.PageType;


namespace solitaire
{
    class Gui
    {
        /// <summary>
        /// Four gamepads plus one parameterless Controller; Update casts every active entry to
        /// Controller, so each entry here has to be one.
        /// </summary>
        static IController[] allControllers = new IController[] {
            new Controller(PlayerIndex.One),
            new Controller(PlayerIndex.Two),
            new Controller(PlayerIndex.Three),
            new Controller(PlayerIndex.Four),
            new Controller() };
        /// <summary>
        /// In trial mode only layout indexes 0 to 4 are open; the ifLockedByTrial and
        /// ifNextLockedByTrial guards compare against this.
        /// </summary>
        const int numPuzzlesInTrial = 5;

        GameState gameState;
        AudioManager sounds;
        PageRenderer pageRenderer;
        /// <summary>
        /// Pages that cancel or "back" return to. Only revisitable pages, and pages left for a
        /// liveErrorMessage page, are pushed.
        /// </summary>
        Stack<PageInfo> history = new Stack<PageInfo>();
        /// <summary>
        /// returnStack and savedHistoryStack are pushed and popped together. Each open subroutine
        /// has one frame: the calling page, and the history that was active when it was entered.
        /// </summary>
        Stack<PageInfo> returnStack = new Stack<PageInfo>();
        Stack<Stack<PageInfo>> savedHistoryStack = new Stack<Stack<PageInfo>>();
        Dictionary<string, PageInfo> pages;
        PageInfo currentPage;
        AttractConfig attractConfig;
        PuzzleConfig puzzleConfig;
        TutorialConfig tutorialConfig;
        GameConfiguration currentGameConfig;
        /// <summary>
        /// When true, Draw shows no pages, and processEvent hands every event to the game state and
        /// swallows all but debug events.
        /// </summary>
        bool hideGui = false;
        PageInfo debugMenu;
        bool showDebugMenu = false;
        bool paidFor = false;
        /// <summary>
        /// Cleared by initTutorial and set when the tutorial board has no moves left; read by the
        /// ifNotSeenUndoMessage guard.
        /// </summary>
        bool seenUndoMessage = false;
        public bool IsTesting;

        /// <summary>
        /// Shared one-element array. activeControllers points either here or at allControllers, and
        /// isCurrentPlayer tells the two modes apart by reference.
        /// </summary>
        IController[] singleController = new IController[] { allControllers[0] };
        IController[] activeControllers = allControllers;

        /// <summary>
        /// Counts updates between storage connection checks in handleStorageDisconnected.
        /// </summary>
        int storagePollFrame = 0;

        public Gui(GraphicsDevice gd, Loader loader, GameState gameState)
        {
            this.sounds = loader.sounds;
            this.gameState = gameState;
            this.pageRenderer = new PageRenderer(gd, loader);
            this.attractConfig = new AttractConfig();
            this.tutorialConfig = new TutorialConfig();
            this.puzzleConfig = new PuzzleConfig(gameState);
            this.currentGameConfig = attractConfig;
            this.pages = loader.guiPages;
            // These fixed page ids have to exist in the loaded page set, or the dictionary lookup
            // throws.
            this.currentPage = pages["Main"];
            this.debugMenu = pages[DebugMenu.pageName];
            // List pages take one link per item, so the link count sets how far the cursor can
            // move on them.
            pages["PegMenu"].links.AddRange(loader.pegThumbs.orderedNames);
            pages["WorldMenu"].links.AddRange(loader.boardThumbs.orderedNames);
            PageInfo puzzleMenu = pages["PuzzleMenu"];
            // Puzzle menu links are just the indexes "0" up to numLayoutsPerBoard - 1.
            for (int i = 0; i < PuzzleConfig.numLayoutsPerBoard; i++) {
                puzzleMenu.links.Add(i.ToString());
            }

            // This could happen on a background thread. No need to poll for it.
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs>(SignedInGamer_SignedOut);
        }

        /// <summary>
        /// The menu flow is abandoned only when the signed-out gamer is the one in control and the
        /// current page isn't Main. Pending subroutine frames are dropped, Main is entered and the
        /// attract sequence is reloaded. If that gamer was on the purchase sign-in page,
        /// SignedInToPurchase is shown after Main. The game state hears of the sign-out in every
        /// case.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (isCurrentPlayer(e.Gamer.PlayerIndex) && currentPage.id != "Main") {
                IController sourceController = activeControllers[0];
                Event e2 = new Event(sourceController);
                // Captured before navigating, since goToPage replaces currentPage.
                bool currentPageWasSigninPurchaser = (currentPage.id == "SignInPurchaser");
                returnStack.Clear();
                savedHistoryStack.Clear();
                goToPage("Main", e2);
                currentGameConfig = gameState.LoadAttractSequence();
                if (currentPageWasSigninPurchaser)
                    goToPage("SignedInToPurchase", e2);
            }
            gameState.ReflectSignOut(e.Gamer.PlayerIndex);
        }

        bool isCurrentPlayer(PlayerIndex playerIndex)
        {
            // True only in single-controller mode, for the controlling player's index, and only
            // when the game state holds data for that player.
            return activeControllers == singleController && activeControllers[0].PlayerIndex == playerIndex && gameState.HavePlayerData(activeControllers[0].PlayerIndex);
        }


        private void loadConfig(GameConfiguration gameConfig)
        {
            // Makes gameConfig current and also loads its layout onto the board, which plain
            // assignments to currentGameConfig elsewhere don't do.
            currentGameConfig = gameConfig;
            gameState.LoadLayout(gameConfig, true);
        }

        void enableAllControllers()
        {
            activeControllers = allControllers;
        }

        void enableSingleController(IController controller)
        {
            // A null controller leaves the mode unchanged. Otherwise later input comes only from
            // the chosen controller, with the automatic one mapped to player one's pad.
            if (controller != null) {
                // Any player can be the "active" player in the attract sequence
                if (controller.IsAutomatic) {
                    singleController[0] = allControllers[0];
                } else {
                    singleController[0] = controller;
                }
                activeControllers = singleController;
            }
        }

        /// <summary>
        /// If the storage device that we saved player progress to is currently connected,
        /// return false. If it's no longer connected, proceed to the appropriate error page.
        /// </summary>
        bool handleStorageDisconnected()
        {
            // The counter only advances while progress exists and neither file is saving, and the
            // check fires once it passes 60, i.e. on every 61st such update.
            const int pollPeriodFrames = 60;
            Event e = new Event(activeControllers[0]);

            if (gameState.Progress != null
                && !gameState.Progress.IsSaving
                && !gameState.options.IsSaving) {
                if (++storagePollFrame > pollPeriodFrames) {
                    storagePollFrame = 0;
                    bool connected = (gameState.Progress.IsConnected && gameState.options.IsConnected);
                    if (!connected) {
                        // Skipping both disconnected pages makes the redirect and sign-out happen
                        // once. The in-game variant is used when the player is on the Game page.
                        // Only this branch returns true.
                        if (currentPage.id != "StorageDisconnected" && currentPage.id != "StorageDisconnectedInGame") {
                            goToPage((currentPage.id == "Game") ? "StorageDisconnectedInGame" : "StorageDisconnected", e);
                            gameState.SignOut();
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        bool allowedToPurchase()
        {
            PlayerIndex playerIndex = activeControllers[0].PlayerIndex;
            // Purchasing needs a signed-in gamer at the controlling index who has the
            // purchase-content privilege.
            return (Gamer.SignedInGamers[playerIndex] != null)
                && Gamer.SignedInGamers[playerIndex].Privileges.AllowPurchaseContent;
        }

        bool testGuard(string guardName, PageInfo ownerPage)
        {
            // Evaluates the guard part of a "Page[guard]" link. World, puzzle and peg guards read
            // the owner page's cursor as the index to test. Unknown names return false, which
            // makes the guarded link unusable.
            switch (guardName) {
                case "ifWorldUnlocked": return puzzleConfig.IsSectionUnlocked(ownerPage.currentItem);
                case "ifPuzzleUnlocked": return puzzleConfig.IsLayoutUnlocked(ownerPage.currentItem);
                case "ifPuzzleSolved": return puzzleConfig.isSolved;
                case "ifPegUnlocked": return gameState.Progress.IsPegUnlocked(ownerPage.currentItem);
                case "ifDoneTutorial": return gameState.Progress.GetStats(GameMode.tutorial, 0).solved;
                case "ifNotSeenUndoMessage": return !seenUndoMessage;
                case "ifNeedUnlockMessage": return gameState.worldToAnnounce != 0 || gameState.pegToAnnounce != 0;
                case "ifNeedCompletionMessage": return gameState.announceCompletion;
                // True when the puzzle configuration is current and on the mode's last layout,
                // e.g. layoutIndex 9 when there are 10 layouts.
                case "ifLastPuzzle": return currentGameConfig == puzzleConfig && puzzleConfig.layoutIndex == gameState.layouts.NumLayouts(puzzleConfig.mode) - 1;
                case "ifSuccess": return gameState.boardState.Suceeded();
                case "ifSinglePeg": return gameState.boardState.NumPegs == 1;
                case "ifNewWorld": return puzzleConfig.puzzleIndex == 0;
                case "ifAllowedToPurchase": return allowedToPurchase();
                case "ifValidPlayer": return isCurrentPlayer(activeControllers[0].PlayerIndex);
                case "ifPaidFor": return !Guide.IsTrialMode;
                // With numPuzzlesInTrial at 5, layoutIndex 5 and up are locked in trial. The
                // next-puzzle variant already fires at index 4, because index 5 would follow it.
                case "ifLockedByTrial": return Guide.IsTrialMode && currentGameConfig == puzzleConfig && puzzleConfig.layoutIndex >= numPuzzlesInTrial;
                case "ifNextLockedByTrial": return Guide.IsTrialMode && currentGameConfig == puzzleConfig && puzzleConfig.layoutIndex + 1 >= numPuzzlesInTrial;
                default: return false;
            }
        }

        void updateWorld(PageInfo p)
        {
            // Copies the list page's cursor into the puzzle configuration; the world menu also
            // sets the attract board. It then reloads the current configuration's layout so the
            // board matches the selection.
            switch (p.id) {
                case "WorldMenu": attractConfig.boardIdx = puzzleConfig.boardIdx = p.currentItem; break;
                case "PuzzleMenu": puzzleConfig.puzzleIndex = p.currentItem; break;
                case "PegMenu": puzzleConfig.SetSpecificPeg(p.currentItem); break;
            }
            gameState.LoadLayout(currentGameConfig);
        }

        void runActions(Event e, List<string> actionList, PageInfo ownerPage, PageInfo fromPage, PageInfo toPage)
        {
            // Runs a page's entry or exit action names in order; unknown names are ignored.
            // ownerPage is the page whose list is running.
            foreach (string action in actionList) {
                switch (action) {
                    case "initTutorial":
                        seenUndoMessage = false;
                        loadConfig(tutorialConfig);
                        break;
                    case "markTutorialDone":
                        gameState.Progress.LogSuccess(GameMode.tutorial, 0, 0, 0);
                        break;
                    case "startDemo":
                        gameState.AutoSolve();
                        break;
                    case "startWorldSelect":
                        // Cancelling back into the world menu keeps the current board selected;
                        // any other arrival jumps to the first section not yet completed.
                        ownerPage.currentItem = puzzleConfig.boardIndex;
                        if (e.function != Func.cancel)
                            ownerPage.currentItem = puzzleConfig.FirstIncompleteSection();
                        currentGameConfig = attractConfig;
                        updateWorld(ownerPage);
                        gameState.StartBoardSelectAnim();
                        break;
                    case "startPuzzleSelect":
                        // Only accept jumps to the first unsolved puzzle and resets the peg, in
                        // both the configuration and the peg menu cursor, to the board's native
                        // peg. Other arrivals keep the previous puzzle.
                        ownerPage.currentItem = puzzleConfig.puzzleIndex;
                        if (e.function == Func.accept) {
                            ownerPage.currentItem = puzzleConfig.FirstUnsolvedInSection();
                            puzzleConfig.SetSpecificPeg(puzzleConfig.nativePegIndex);
                            pages["PegMenu"].currentItem = puzzleConfig.nativePegIndex;
                        }
                        currentGameConfig = puzzleConfig;
                        updateWorld(ownerPage);
                        gameState.StartPuzzleSelectAnim();
                        break;
                    case "startPegSelect":
                        // The peg cursor is reset to the native peg only when history is empty.
                        if (history.Count == 0) {
                            ownerPage.currentItem = puzzleConfig.nativePegIndex;
                            updateWorld(ownerPage);
                        }
                        gameState.StartPegSelectAnim();
                        break;
                    case "initSelectedPuzzle":
                        loadConfig(puzzleConfig);
                        break;
                    case "nextPuzzle":
                        // Advance acts on whichever configuration is current, whether tutorial,
                        // puzzle or attract.
                        currentGameConfig.Advance();
                        break;
                    case "resetGame":
                        gameState.ResetCurrentLayout();
                        break;
                    case "undoMove":
                        gameState.UndoMove();
                        gameState.LookAtBoard();
                        break;
                    case "resetMenu":
                        ownerPage.currentItem = 0;
                        break;
                    case "clearHistory":
                        history.Clear();
                        break;
                    case "clearCallStack":
                        // Both stacks are cleared together to keep their frames paired.
                        returnStack.Clear();
                        savedHistoryStack.Clear();
                        break;
                    case "beginAttract":
                        currentGameConfig = gameState.LoadAttractSequence();
                        break;
                    case "startAttractAnim":
                        gameState.StartAttractAnim();
                        break;
                    case "startUnlockMusic":
                        sounds.SetMusicType(MusicType.unlock);
                        break;
                    case "stopUnlockMusic":
                        sounds.SetMusicType(MusicType.results);
                        break;
                    case "startGameCompleteAnim":
                        currentGameConfig = gameState.LoadAttractSequence();
                        gameState.StartDancing();
                        sounds.SetMusicType(MusicType.unlock);
                        break;
                    case "enableAllControllers":
                        enableAllControllers();
                        break;
                    case "enableSingleController":
                        enableSingleController(e.controller);
                        break;
                    case "showMarketplace":
                        // Without the purchase privilege this does nothing.
                        if (allowedToPurchase()) {
                            Guide.ShowMarketplace(e.controller.PlayerIndex);
                        }
                        break;
                    case "showLiveSignIn":
                        Guide.ShowSignIn(1, true);
                        break;
                    case "saveOptions":
                        gameState.options.BeginSave();
                        break;
                }
            }
        }

        void adjustOptions(PageInfo p, Flag flag)
        {
            // Left and right change the selected row's volume in steps of 3, kept between
            // AudioManager.minVolumeDb and 0. For example, right takes -3 to 0, but at 0 the value
            // stays and the denied sound plays. The options array is changed in place and applied
            // to the audio manager at once.
            int[] vols = gameState.options.VolumesDb;
            int i = p.currentItem;
            if (flag == Flag.left) {
                if (vols[i] > AudioManager.minVolumeDb) {
                    vols[i] -= 3;
                    sounds.SetVolumes(gameState.options);
                    sounds.GuiCursor();
                    pageRenderer.StartListAnimation();
                }
                else
                    sounds.GuiDenied();
            }
            if (flag == Flag.right) {
                if (vols[i] < 0) {
                    vols[i] += 3;
                    sounds.SetVolumes(gameState.options);
                    sounds.GuiCursor();
                    pageRenderer.StartListAnimation();
                }
                else
                    sounds.GuiDenied();
            }
        }

        void playSoundForFunc(Func function)
        {
            // Only accept, X, cancel and pause make a sound. Other functions, such as Func.none
            // used for the second step of back2, stay silent.
            switch (function) {
                case Func.accept: case Func.xbutton: sounds.GuiAccept(); break;
                case Func.cancel: case Func.pause: sounds.GuiCancel(); break;
            }
        }

        void enterPage(PageInfo nextPage, Event e)
        {
            // The leaving page's exit actions run before the new page's entry actions, so both
            // still see the old currentPage.
            playSoundForFunc(e.function);
            pageRenderer.StartListAnimation();
            pageRenderer.StartMenuAnimation();
            runActions(e, currentPage.exitActions, currentPage, currentPage, nextPage);
            runActions(e, nextPage.entryActions, nextPage, currentPage, nextPage);
            currentPage = nextPage;

            // Indirect pages forward at once, to next if it is set, or else to the first link
            // whose guard passes. Subroutine pages push a return frame, start an empty history and
            // enter their first link. The sign-in page starts sign-in for the controlling player.
            if (nextPage.type == PageType.indirect) {
                if (nextPage.next != "") {
                    goToPage(nextPage.next, new Event(e.controller));
                } else {
                    switchToPage(nextPage.links, new Event(e.controller));
                }
            } else if (nextPage.type == PageType.callSubroutine) {
                returnStack.Push(nextPage);
                savedHistoryStack.Push(history);
                history = new Stack<PageInfo>();
                goToPage(nextPage.links[0], new Event(e.controller));
            } else if (nextPage.type == PageType.begnLiveSignIn) {
                this.gameState.BeginSignIn(activeControllers[0].PlayerIndex);
            }
        }

        bool isRevisitable(PageInfo page)
        {
            // Indirect, subroutine and tutorial simulation pages are not pushed when left, so back
            // skips over them.
            return page.type != PageType.indirect
                && page.type != PageType.callSubroutine
                && page.type != PageType.tutorialSimulation;
        }

        string conditionalNextPage(string pageId)
        {
            // Splits on both brackets: "Foo[ifPaidFor]" gives Foo, ifPaidFor and an empty tail,
            // and yields Foo only if the guard holds, else the empty string. Ids without brackets
            // pass through unchanged. The guard reads currentPage, not the page the link came
            // from.
            string[] s = pageId.Split('[', ']');
            if (s.Length > 1) {
                string guard = s[1];
                if (testGuard(guard, currentPage))
                    return s[0];
                return "";
            } else {
                return pageId;
            }
        }

        void switchToPage(List<string> links, Event e)
        {
            // Goes to the first link whose guard passes; if none passes, only the denied sound
            // plays.
            foreach (string link in links) {
                string next = conditionalNextPage(link);
                if (next.Length > 0) {
                    goToPage(next, e);
                    return;
                }
            }
            sounds.GuiDenied();
        }

        void goToPage(string pageId, Event e)
        {
            // An empty id comes from a failed guard or an empty next or prev; it gets the denied
            // sound and animation, while an unknown id gets only the sound.
            pageId = conditionalNextPage(pageId);
            if (pageId == "back") {
                goBack(e);
                return;
            }
            if (pageId == "back2") {
                goBack(e);
                // The second step uses Func.none so only one sound plays.
                goBack(new Event(Func.none, e.controller));
                return;
            }
            if (pageId == "return") {
                // Runs the subroutine's last exit actions with no target page, then restores the
                // caller's frame and continues at the subroutine page's next. Popping needs an
                // open frame; Stack.Pop throws when it is empty.
                runActions(e, currentPage.exitActions, currentPage, currentPage, null);
                currentPage = returnStack.Pop();
                history = savedHistoryStack.Pop();
                goToPage(currentPage.next, e);
                return;
            }
            if (pageId != "") {
                PageInfo nextPage;
                if (pages.TryGetValue(pageId, out nextPage)) {
                    // These page types restart at cursor 0 on every entry; for
                    // tutorialComputerPlay that value is the update counter.
                    if (nextPage.type == PageType.menu || nextPage.type == PageType.liveErrorMessage || nextPage.type == PageType.tutorialComputerPlay)
                        nextPage.currentItem = 0;
                    // Error pages always record the page they interrupt so back can return to it.
                    if (isRevisitable(currentPage) || nextPage.type == PageType.liveErrorMessage)
                        history.Push(currentPage);

                    enterPage(nextPage, e);
                    return;
                }
                else {
                    sounds.GuiDenied();
                    return;
                }
            }
            sounds.GuiDenied();
            pageRenderer.StartDeniedAnimation();
        }

        void goBack(Event e)
        {
            // Re-entering a page from history runs its actions again but does not push the page
            // being left.
            if (history.Count > 0) {

                PageInfo nextPage = history.Pop();
                enterPage(nextPage, e);
            } else {
                sounds.GuiDenied();
            }
        }

        public void Update(GameTime gameTime, EventQueue eventQueue)
        {
            // Each active controller posts its input to the queue before any page logic runs.
            foreach (IController c in activeControllers) {
                Controller controller = (Controller)c;
                controller.Update(gameTime, eventQueue);
            }

            updateTestController(gameTime, eventQueue);

            // An exit page ends the loop by throwing to the caller.
            if (currentPage.type == PageType.exit) {
                throw new ExitException();
            }

            if (currentPage.type == PageType.tutorialComputerPlay) {
                // A computer-play page counts updates in currentItem and moves on when the count
                // reaches 16. Queued events are left unprocessed during those updates.
                if (currentPage.currentItem >= 16) {
                    goToPage(currentPage.next, new Event(activeControllers[0]));
                }
                currentPage.currentItem++;
                return;
            }

            if (handleStorageDisconnected()) {
                // While converting to the "storage disconnected" page, ignore any key presses.
                eventQueue.ClearQueue();
            }

            // Advance out of two special pages when the sign-in has finished
            if (currentPage.type == PageType.begnLiveSignIn || currentPage.type == PageType.waitForLiveSignIn) {
                eventQueue.ClearQueue();
                // begnLiveSignIn waits for the game state's sign-in, and waitForLiveSignIn waits
                // for the system guide to close; then the first link whose guard passes is taken.
                bool signInInProgress = (currentPage.type == PageType.begnLiveSignIn)
                    ? gameState.IsDoingSignIn()
                    : Guide.IsVisible;
                if (!signInInProgress) {
                    switchToPage(currentPage.links, new Event(activeControllers[0]));
                }
            }

            // Only remove the Purchase menu item the first time we notice that the game has been paid for.
            if (!paidFor && !Guide.IsTrialMode) {
                paidFor = true;
                pages["Main"].links.Remove("Purchase");
            }

            // Events are handled in arrival order, and each one may change currentPage before the
            // next is read.
            while (eventQueue.HasEvents()) {
                processEvent(eventQueue.PopEvent());
            }

            // On a selectDisplay page the cursor indexes the whole page dictionary, and the
            // selected page is rendered instead of the current one.
            if (currentPage.type == PageType.selectDisplay) {
                PageInfo focus = pages.Values.ElementAt(currentPage.currentItem);
                pageRenderer.Update(gameTime, focus, history, activeControllers[0]);
            } else {
                pageRenderer.Update(gameTime, currentPage, history, activeControllers[0]);
            }
        }

        void processEvent(Event e)
        {
            // Routes one event to the debug menu, the game board or the menu page, in that order
            // of priority.
            PageInfo ownerPage = currentPage;
            bool returnEarly = false;
            if (showDebugMenu) {
                ownerPage = debugMenu;
                // While the debug menu is open it consumes accept and cancel, and other input acts
                // with the debug menu as owner page.
                if (e.function == Func.accept) { doDebugMenuAction(); return; }
                if (e.function == Func.cancel) { showDebugMenu = false; return; }
            }

            if (ownerPage.type == PageType.game || ownerPage.type == PageType.visitor || (hideGui && !showDebugMenu)) {
                // On game and tutorial pages the board sees the event first, and a true result
                // consumes it.
                returnEarly = gameState.ProcessEvent(e);
            }
            if (ownerPage.type == PageType.visitor && !gameState.boardState.Suceeded()) {
                // An unsolved tutorial board swallows everything except pause and controller loss.
                returnEarly |= (e.function != Func.pause && e.function != Func.controllerOut);
                if (!gameState.boardState.CanMove())
                    seenUndoMessage = true;
            }
            if (hideGui && !showDebugMenu && e.function != Func.debug)
                returnEarly = true;
            if (returnEarly)
                return;

            switch (e.function) {
                case Func.move: break;
                case Func.quit: break;
                case Func.debug: break;

                case Func.pause:
                case Func.controllerOut:
                    if (ownerPage.type == PageType.game)
                        goToPage("PauseMenu", e);
                    else if (ownerPage.type == PageType.visitor || ownerPage.type == PageType.tutorialSimulation)
                        goToPage("TutorialPause", e);
                    else if (ownerPage.type == PageType.liveErrorMessage && e.function != Func.controllerOut)
                        goToPage("back", e);
                    break;

                case Func.cursor:
                    // selectDisplay pages scroll over all pages and other pages over their links;
                    // with one item or fewer the cursor stays put.
                    int numLinks = (ownerPage.type == PageType.selectDisplay) ? pages.Count : ownerPage.links.Count;
                    if (numLinks > 1) {
                        // Multi-listing pages move left and right without wrapping and refresh the
                        // board at each step; e.g. at the last of 5 items, right plays the denied
                        // sound.
                        if (ownerPage.type == PageType.multiListing) {
                            if (e.flag == Flag.left) {
                                if (ownerPage.currentItem > 0) {
                                    ownerPage.currentItem = ownerPage.currentItem - 1;
                                    sounds.GuiCursor();
                                    pageRenderer.StartListAnimation();
                                    updateWorld(ownerPage);
                                }
                                else
                                    sounds.GuiDenied();
                            }
                            if (e.flag == Flag.right) {
                                if (ownerPage.currentItem < numLinks - 1) {
                                    ownerPage.currentItem = ownerPage.currentItem + 1;
                                    sounds.GuiCursor();
                                    pageRenderer.StartListAnimation();
                                    updateWorld(ownerPage);
                                }
                                else
                                    sounds.GuiDenied();
                            }
                        } else {
                            if (e.flag == Flag.up) {
                                // Vertical lists wrap: with 3 links, up from 0 gives (0 - 1 + 3) %
                                // 3 = 2, and down from 2 gives 0.
                                ownerPage.currentItem = (ownerPage.currentItem - 1 + numLinks) % numLinks;
                                sounds.GuiCursor();
                                pageRenderer.StartMenuAnimation();
                            }
                            if (e.flag == Flag.down) {
                                ownerPage.currentItem = (ownerPage.currentItem + 1) % numLinks;
                                sounds.GuiCursor();
                                pageRenderer.StartMenuAnimation();
                            }
                        }
                    }
                    // Options pages also apply left and right to the selected row, whatever the
                    // link count above.
                    if (ownerPage.type == PageType.optionsEditor) {
                        adjustOptions(ownerPage, e.flag);
                        break;
                    }
                    break;

                case Func.accept:
                    // A page with links and a non-empty next always goes to next; otherwise the
                    // selected link is followed. A page with no links goes to next, which, if
                    // empty, is denied.
                    if (ownerPage.links.Count > 0) {
                        if (ownerPage.next != "")
                            goToPage(ownerPage.next, e);
                        else
                            goToPage(ownerPage.links[ownerPage.currentItem], e);
                    } else {
                        goToPage(ownerPage.next, e);
                    }
                    break;

                case Func.cancel:
                    // An explicit prev target takes precedence over history.
                    if (ownerPage.prev != "")
                        goToPage(ownerPage.prev, e);
                    else
                        goBack(e);
                    break;

                case Func.xbutton:
                    // The X button takes the first link, but only on sign-in and purchase prompts.
                    if ((ownerPage.type == PageType.signInPrompt || ownerPage.type == PageType.purchasePrompt) && ownerPage.links.Count > 0) {
                        goToPage(ownerPage.links[0], e);
                    }
                    break;

                case Func.signal:
                    // The advance signal moves a game page on unconditionally, and a tutorial page
                    // only once its board has succeeded.
                    if (e.flag == Flag.advance) {
                        if (ownerPage.type == PageType.game) {
                            goToPage(ownerPage.next, e);
                        }
                        if (ownerPage.type == PageType.visitor && gameState.boardState.Suceeded()) {
                            goToPage(ownerPage.next, e);
                        }
                    }
                    break;
            }
        }

        public void Draw(GraphicsDevice gd)
        {
            if (!hideGui) {
                // While sign-in starts, the page on top of history stays on screen. The debug menu
                // is drawn over whatever else is shown.
                if (currentPage.type == PageType.begnLiveSignIn && history.Count > 0) {
                    pageRenderer.Draw(history.Peek(), gameState, currentGameConfig, pages);
                } else {
                    pageRenderer.Draw(currentPage, gameState, puzzleConfig, pages);
                }
            }
            if (showDebugMenu) {
                pageRenderer.Draw(debugMenu, gameState, puzzleConfig, pages);
            }
        }

        void updateTestController(GameTime gameTime, EventQueue eventQueue)
        {}

        void doDebugMenuAction()
        {}
    }
}
