using System;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>
    /// A client's receiver of the server's events. The server calls Handle over remoting, so the handler it holds must
    /// be of a type the server can load: this one, from the shared library (not generic: Mono's remoting cannot name a
    /// method of a generic type). Handle raises Received in the client, with the event's own arguments.
    /// </summary>
    public sealed class EventSink : MarshalByRefObject
    {
        public event EventHandler Received;

        /// <summary>Fits every event of CommServer: server.DeviceEvent += sink.Handle.</summary>
        public void Handle(object sender, EventArgs args)
        {
            Received?.Invoke(sender, args);
        }

        /// <summary>The sink lives as long as the client holds it.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
