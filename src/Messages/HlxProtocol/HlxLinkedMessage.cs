/*
 * Acts as a container message holding a queue of sub-messages sent one at a time. Subclasses fill
 * it with AddMessage, the sender takes the front entry with PopLinkedMessage, and responses are
 * checked against the most recently popped entry; the container itself expects no response.
 */
using System.Collections.Generic;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal abstract class HlxLinkedMessage:BaseHlxMessage
    {
        private BaseHlxMessage _currMessage;
        protected readonly List<BaseHlxMessage> lstLinkedMessages;

        internal bool HasMessages
        {
            get
            {
                return lstLinkedMessages.Count > 0;
            }
        }

        /// <summary>
        /// Counts the messages still queued, not the original total.
        /// </summary>
        internal int MessageNumber
        {
            get { return lstLinkedMessages.Count; }
        }

        protected HlxLinkedMessage(int netid, byte[] authcode, IEnumerable<BaseHlxMessage> arr) : base(netid, authcode)
        {
            lstLinkedMessages = new List<BaseHlxMessage>(arr);
            ExpectedResponse = eHlxCommands.NoResponse;
        }

        protected HlxLinkedMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            lstLinkedMessages = new List<BaseHlxMessage>();
            ExpectedResponse = eHlxCommands.NoResponse;
        }

        internal void AddMessage(BaseHlxMessage msg)
        {
            lstLinkedMessages.Add(msg);
        }

        public BaseHlxMessage PopLinkedMessage()
        {
            if (lstLinkedMessages == null || lstLinkedMessages.Count == 0) return null;
            _currMessage = lstLinkedMessages[0];
            lstLinkedMessages.RemoveAt(0); return _currMessage;
        }

        public void PushToTopLinkedMessage(BaseHlxMessage msg)
        {
            lstLinkedMessages.Insert(0, msg);
        }

        public override bool CheckResponse(eHlxCommands response)
        {
            // Delegates to the last popped message, so it must only be called after
            // PopLinkedMessage has returned one; before that _currMessage is null.
            return _currMessage.CheckResponse(response);
        }
    }
}
