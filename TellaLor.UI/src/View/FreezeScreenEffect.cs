using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    /// <summary>
    /// The renderer listens to StateChanged and blocks touches between StartFreeze and StopFreeze.
    /// </summary>
    public class FreezeScreenEffect : RoutingEffect 
    {
        /// <summary>
        /// Freeze the screen for a specified graceperiod.
        /// </summary>
        public async Task FreezeFor(int duration)
        {
            // The duration is in milliseconds, as Task.Delay takes it.
            await FreezeUntil(Task.Delay(duration));
        }

        /// <summary>
        /// Freeze the screen for as long as the provided task takes to complete.
        /// </summary>
        public async Task FreezeUntil(Task complete)
        {
            // StopFreeze is raised even if complete faults or is cancelled.
            this.StateChanged?.Invoke(this, new FreezeScreenEffectEventArgs(FreezeScreenEffectEventArgs.States.StartFreeze));
            try
            {
                await complete;
            }
            finally
            {
                this.StateChanged?.Invoke(this, new FreezeScreenEffectEventArgs(FreezeScreenEffectEventArgs.States.StopFreeze));
            }
        }
        
        /// <summary>
        /// This allows the renderer to recieve calls on when to freeze and unfreeze the screen.
        /// </summary>
        public event EventHandler<FreezeScreenEffectEventArgs> StateChanged;
        
        /// <summary>
        /// The effect name must match the one each platform registers.
        /// </summary>
        public FreezeScreenEffect() : base("TellaLor.FreezeScreenEffect") { }

        // This causes the effect to get send into each platform's screen renderer.
        //   each platform can "do their thing" to stop the touch events from going
        //   through to the controls.
        
        public class FreezeScreenEffectEventArgs : EventArgs
        {
            public enum States
            {
                /// <summary>
                /// None is the default and is never raised by this class.
                /// </summary>
                None,
                StartFreeze,
                StopFreeze
            }
           
            public States State { get; private set; }
            
            public FreezeScreenEffectEventArgs(States newState)
            {
                this.State = newState;
            }
        }
    }
}
