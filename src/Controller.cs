/*
 * Turns keyboard or gamepad input into game events once per frame. Update reads the current device
 * state and compares it with the state saved by the previous call to find fresh presses. It walks
 * the static mappings table and enqueues an Event for each hit, and more events while a repeatable
 * input stays held. All mappings share one repeat timer and the last queued event, which pace
 * auto-repeat. Update must run every frame so the saved states stay one frame old; a gamepad
 * controller also reports when its pad is connected or disconnected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace solitaire
{
    class Controller: IController
    {
        private readonly PlayerIndex playerIndex;
        private bool isKeyboard;
        private KeyboardState oldKbState;
        private GamePadState oldPadState;

        private readonly TimeSpan autoRepeatPeriod;
        private readonly TimeSpan autoRepeatDelay;
        /// <summary>
        /// Countdown until a held repeatable input may fire again; queue sets it and Update lowers
        /// it by the elapsed real time.
        /// </summary>
        private TimeSpan timeTillRepeat;
        /// <summary>
        /// The last event queued; a held input repeats only while its event equals this one.
        /// </summary>
        private Event lastEvent;

        private List<Buttons> rightStickButtons = new List<Buttons>() { Buttons.RightThumbstickUp, Buttons.RightThumbstickDown, Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight };
        private List<Buttons> leftStickButtons = new List<Buttons>() { Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight };

        public override bool IsAutomatic { get { return false; } }
        public override PlayerIndex PlayerIndex { get { return playerIndex; } }
        
        /// <summary>
        /// Gamepad controller. Both previous states are seeded with the current ones, so inputs
        /// already down at creation are not reported as hits.
        /// </summary>
        public Controller(PlayerIndex playerIndex):base() { 
            this.playerIndex = playerIndex;
            oldPadState = GamePad.GetState(playerIndex);
            oldKbState = Keyboard.GetState();

            autoRepeatPeriod = new TimeSpan(0,0,0,0, 100);
            autoRepeatDelay = new TimeSpan(0,0,0,0, 400);
        }
        /// <summary>
        /// Keyboard controller for player one. The previous pad state stays at its default, so the
        /// gamepad side never registers input or connection changes.
        /// </summary>
        public Controller() { 
            this.playerIndex = PlayerIndex.One;
            isKeyboard = true;
            oldKbState = Keyboard.GetState();

            autoRepeatPeriod = new TimeSpan(0,0,0,0, 100);
            autoRepeatDelay = new TimeSpan(0,0,0,0, 400);
        }

        /// <summary>
        /// Returns true when button is a right-stick direction and any right-stick direction is
        /// down in pad. Called with the previous state, it stops a right-stick hit when the stick
        /// swings from one direction to another without returning to centre.
        /// </summary>
        private bool sameStickIsHeld(GamePadState pad, Buttons button) {
           foreach (Buttons b in rightStickButtons) {
                if (b == button) {
                    foreach (Buttons bb in rightStickButtons) {
                       if (pad.IsButtonDown(bb)) { return true; }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Keys.None and Buttons.None mark an empty binding and never count as held.
        /// </summary>
        private bool keyIsHeld(KeyboardState kb, Keys key) { return (key != Keys.None) && kb.IsKeyDown(key); }
        private bool buttonIsOutsideDeadZone(GamePadState pad, Buttons button) {
            // Accepts a left-stick direction only when the stick lies near that axis. Horizontal
            // needs 2*|X| > |Y| and vertical needs |X| < 2*|Y|. For X=0.3, Y=0.9 only up or down
            // counts, since 0.6 < 0.9; for X=0.6, Y=0.9 both count. Other buttons always pass.
            if (button == Buttons.LeftThumbstickLeft || button == Buttons.LeftThumbstickRight) { return 2*Math.Abs(pad.ThumbSticks.Left.X) > Math.Abs(pad.ThumbSticks.Left.Y); }
            else if (button == Buttons.LeftThumbstickUp || button == Buttons.LeftThumbstickDown) { return Math.Abs(pad.ThumbSticks.Left.X) < 2 * Math.Abs(pad.ThumbSticks.Left.Y); }
            return true;
        }
        private bool keyIsHeld(GamePadState pad, Buttons button) { return (button != Buttons.None) && pad.IsButtonDown(button) && buttonIsOutsideDeadZone(pad, button); }
        /// <summary>
        /// A hit is an input that is down now but was not down in the state saved by the previous
        /// Update.
        /// </summary>
        private bool keyWasHit(KeyboardState kb, Keys key) { return keyIsHeld(kb, key) && !keyIsHeld(oldKbState, key); }
        private bool keyWasHit(GamePadState pad, Buttons button) { return keyIsHeld(pad, button) && !keyIsHeld(oldPadState, button) && !sameStickIsHeld(oldPadState, button); }

        private void queue(EventQueue eventQueue, Event e) {
            eventQueue.Enqueue(e);
            // A first press waits autoRepeatDelay (400 ms) before it repeats; each repeat of the
            // same event then waits autoRepeatPeriod (100 ms).
            timeTillRepeat = (e.Equals(lastEvent)) ? autoRepeatPeriod : autoRepeatDelay;
            lastEvent = e;
        }

        public override void Update(GameTime gameTime, EventQueue eventQueue)
        {
            // Only one device is polled. The other keeps its previous state, so it yields no hits.
            KeyboardState kbState = isKeyboard ? Keyboard.GetState(): oldKbState;
            GamePadState gpState = isKeyboard ? oldPadState : GamePad.GetState(playerIndex, GamePadDeadZone.Circular);
            // The timer is lowered only while positive, so a long idle stretch does not push it
            // far below zero.
            if (timeTillRepeat > TimeSpan.Zero) { timeTillRepeat -= gameTime.ElapsedRealTime; }

            // The A button serves as a gamepad shift, like either Shift key.
            Buttons nullButton = Buttons.A;
            bool shiftIsHeld = kbState.IsKeyDown(Keys.LeftShift) || kbState.IsKeyDown(Keys.RightShift) || gpState.IsButtonDown(nullButton);

            foreach (Mapping m in mappings)
            {
                // Shifted mappings (move) and unshifted ones (cursor) share inputs, so only those
                // matching the shift state are tried. The A-button mapping is tried either way, so
                // accept still fires while A acts as shift.
                if ((m.needShift == shiftIsHeld) || (m.button == nullButton))
                {
                    Event e = new Event(m.func, m.flag, this);
                    // A hit queues at once. A held input queues only if its event was the last one
                    // queued and the timer has run out. When the last event's inputs are released,
                    // lastEvent is cleared, so the next press waits the full delay.
                    if (keyWasHit(kbState, m.key) || keyWasHit(gpState, m.button) || keyWasHit(gpState, m.altButton)) { queue(eventQueue, e); }
                    else if (keyIsHeld(kbState, m.key) || keyIsHeld(gpState, m.button) || keyIsHeld(gpState, m.altButton))
                    { if (m.repeat && e.Equals(lastEvent) && timeTillRepeat <= TimeSpan.Zero) { queue(eventQueue, e); } }
                    else if (e.Equals(lastEvent)) { lastEvent = new Event(Func.none, this); }
                }
            }

            // Reports a gamepad plugged in or removed since the previous Update.
            if (gpState.IsConnected != oldPadState.IsConnected) { queue(eventQueue, new Event((gpState.IsConnected ? Func.controllerEnters : Func.controllerLeaves), this)); }

            // Saving the states last keeps them one frame old for the next call's hit detection.
            oldKbState = kbState;
            oldPadState = gpState;
        }

        /// <summary>
        /// Counts the connected gamepads across the four player slots, giving 0 to 4.
        /// </summary>
        public static int NumConnected { get {
            return 
                (GamePad.GetState(PlayerIndex.One).IsConnected ? 1 : 0)
              + (GamePad.GetState(PlayerIndex.Two).IsConnected ? 1 : 0)
              + (GamePad.GetState(PlayerIndex.Three).IsConnected ? 1 : 0)
              + (GamePad.GetState(PlayerIndex.Four).IsConnected ? 1 : 0);
            }
	    }

        /// <summary>
        /// The D-pad, left stick and arrow keys move the cursor when unshifted and issue move when
        /// shifted. The right stick and E/D/S/F issue move without shift. Escape is bound to both
        /// cancel and pause, so one press queues both.
        /// </summary>
        private static Mapping[] mappings = new Mapping[] {
												new Mapping( Func.cursor, Flag.up   , Buttons.DPadUp   , Buttons.LeftThumbstickUp    , Keys.Up   , false, true  ),
												new Mapping( Func.cursor, Flag.down , Buttons.DPadDown , Buttons.LeftThumbstickDown  , Keys.Down , false, true  ),
												new Mapping( Func.cursor, Flag.left , Buttons.DPadLeft , Buttons.LeftThumbstickLeft  , Keys.Left , false, true  ),
												new Mapping( Func.cursor, Flag.right, Buttons.DPadRight, Buttons.LeftThumbstickRight , Keys.Right, false, true  ),

                                                new Mapping( Func.move, Flag.up   , Buttons.DPadUp   , Buttons.LeftThumbstickUp    , Keys.Up   , true , true  ),
                                                new Mapping( Func.move, Flag.down , Buttons.DPadDown , Buttons.LeftThumbstickDown  , Keys.Down , true , true  ),
                                                new Mapping( Func.move, Flag.left , Buttons.DPadLeft , Buttons.LeftThumbstickLeft  , Keys.Left , true , true  ),
                                                new Mapping( Func.move, Flag.right, Buttons.DPadRight, Buttons.LeftThumbstickRight , Keys.Right, true , true  ),
                                                new Mapping( Func.move, Flag.up   , Buttons.None     , Buttons.RightThumbstickUp   , Keys.E    , false, true  ),
                                                new Mapping( Func.move, Flag.down , Buttons.None     , Buttons.RightThumbstickDown , Keys.D    , false, true  ),
                                                new Mapping( Func.move, Flag.left , Buttons.None     , Buttons.RightThumbstickLeft , Keys.S    , false, true  ),
                                                new Mapping( Func.move, Flag.right, Buttons.None     , Buttons.RightThumbstickRight, Keys.F    , false, true  ),

                                                new Mapping( Func.accept , Flag.none, Buttons.A    , Buttons.None    , Keys.Enter , false, false ),
                                                new Mapping( Func.cancel , Flag.none, Buttons.B    , Buttons.None    , Keys.Escape, false, false ),
                                                new Mapping( Func.xbutton, Flag.none, Buttons.X    , Buttons.None    , Keys.X     , false, false ),
                                                new Mapping( Func.pause  , Flag.none, Buttons.Start, Buttons.None    , Keys.Escape, false, false ),
                                                new Mapping( Func.cancel , Flag.none, Buttons.Back , Buttons.None    , Keys.Back  , false, false ),
                                              };
        /// <summary>
        /// One table row. func and flag form the event; button, altButton and key are its inputs,
        /// with None for an empty binding. needShift selects the shifted or unshifted state, and
        /// repeat allows auto-repeat while held.
        /// </summary>
        private struct Mapping {
            public Func func;
            public Flag flag;
            public Buttons button;
            public Buttons altButton;
            public Keys key;
            public bool needShift;
            public bool repeat;
            public Mapping(Func func, Flag flag, Buttons button, Buttons altButton, Keys key, bool needShift, bool repeat) {
                this.func = func;
                this.flag = flag;
                this.button = button;
                this.altButton = altButton;
                this.key = key;
                this.needShift = needShift;
                this.repeat = repeat;
            }
        }
    }
}
