/*
 * Carries the add-in update state that VstoUpdateManager's StateChanged event reports to its
 * handlers.
 */
using System;

namespace RalmeVel.Utilities
{
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(State currentState)
        {
            CurrentState = currentState;
        }

        public State CurrentState { get; }
    }
}
