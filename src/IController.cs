using Microsoft.Xna.Framework;


namespace solitaire
{
    /// <summary> Superclass of all controllers. Receives updates and handles flow of control </summary>
    abstract class IController
    {
        public abstract void Update(GameTime gameTime, EventQueue eventQueue);

        public virtual bool IsAutomatic     { get { return true; } }
        public virtual PlayerIndex PlayerIndex { get { return PlayerIndex.One; } }
    }

    /// <summary>
    /// Pairs control functions with the controllers they control so no controller can steal the input of another
    /// </summary>
    struct Event
    {
        public Func function;
        public Flag flag;
        public IController controller;

        public Event(IController controller)
        { this.function = Func.none; this.flag = Flag.none; this.controller = controller; }

        public Event(Func function, IController controller)
            { this.function = function; this.flag = Flag.none; this.controller = controller; }

        public Event(Func function, Flag flag, IController controller) 
            { this.function = function; this.flag = flag; this.controller = controller; }

        /// <summary>
        /// Only the typed overload compares fields; this one returns false for any argument,
        /// including another Event.
        /// </summary>
        public override bool Equals(object obj)
            { return false; }

        /// <summary>
        /// Function fills the low 16 bits and flag the bits above, matching the fields the typed
        /// Equals compares.
        /// </summary>
        public override int GetHashCode()
            { return (((int)function | ((int)flag << 16)).GetHashCode()); }

        /// <summary>
        /// The controller is not compared, so events with the same function and flag from different
        /// controllers are equal.
        /// </summary>
        public bool Equals(Event other)
            { return function == other.function && flag == other.flag; }
    }

    // flags tell us about events. Type them as Event(flags, controller)
    // dispatch grabs a control handle and that means it is off limit to other controllers simultaneously updating

    class EventQueue
    {
        public void Enqueue(Event e) { events.Enqueue(e); }

        public bool HasEvents() { return events.Count > 0; }

        /// <summary>
        /// Events come out in the order they were queued; call HasEvents first, as Dequeue throws
        /// on an empty queue.
        /// </summary>
        public Event PopEvent() { return events.Dequeue(); }

        public void ClearQueue() { events.Clear(); }

        public void QueueSignal(Flag flag) { events.Enqueue(new Event(Func.signal, flag, null)); }

        private System.Collections.Generic.Queue<Event> events = new System.Collections.Generic.Queue<Event>();
    }
}
