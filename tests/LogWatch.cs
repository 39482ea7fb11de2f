/*
 * Records the text of every error and message raised by the RILCommonDebug singleton, from
 * construction until Dispose, each kind in its own list. Each list is locked when it is added to
 * and when it is read, and the properties return copies taken under that lock.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>The errors and messages the server logs while it is alive (DB methods log their failures and return null, 0 or false).</summary>
    internal sealed class LogWatch : IDisposable
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> messages = new List<string>();

        public LogWatch()
        {
            RILCommonDebug.Instance.ErrorAdded += OnError;
            RILCommonDebug.Instance.MessageAdded += OnMessage;
        }

        public string[] Errors
        {
            get { lock (errors) return errors.ToArray(); }
        }

        public string[] Messages
        {
            get { lock (messages) return messages.ToArray(); }
        }

        private void OnError(object sender, LogEventArgs e)
        {
            lock (errors) errors.Add(e.Text);
        }

        private void OnMessage(object sender, LogEventArgs e)
        {
            lock (messages) messages.Add(e.Text);
        }

        /// <summary>
        /// Detaching stops recording; without it the singleton keeps this object alive and keeps
        /// calling it after the test.
        /// </summary>
        public void Dispose()
        {
            RILCommonDebug.Instance.ErrorAdded -= OnError;
            RILCommonDebug.Instance.MessageAdded -= OnMessage;
        }
    }
}
