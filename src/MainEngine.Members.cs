using System;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
    /// <summary>The backing fields of MainEngine's members that no piece declares.</summary>
    internal sealed partial class MainEngine
    {
        /// <summary>Backing field of IsRemotingStarted.</summary>
        private bool isRemotingStarted;

        /// <summary>Backing field of Engine, the engine's thread.</summary>
        private Thread engineThread;

        /// <summary>Backing field of the TimerTick event, raised on each minute tick.</summary>
        private EventHandler timerTick;
    }
}
