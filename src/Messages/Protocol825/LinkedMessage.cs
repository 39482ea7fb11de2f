using System.Collections.Generic;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// This abstract messaga class implements the capbility to report, register and handle a linked list of messages
    /// deriving from BaseAc825ProtocolMessage.
    /// </summary>
    public abstract class LinkedMessage : BaseAc825ProtocolMessage, ILinkedMessage<BaseAc825ProtocolMessage>
    {
        /// <summary>
        /// Message list.
        /// </summary>
        protected readonly List<BaseAc825ProtocolMessage> lstLinkedMessages;

        /// <summary>
        /// Check if there are any message in the message list.
        /// </summary>
        public bool HasMessages
        {
            get { return (lstLinkedMessages.Count > 0); }            
        }

        /// <summary>
        /// Returns the number of messages in the message list.
        /// </summary>
        public int MessageNumber
        {
            get { return lstLinkedMessages.Count; }
        }

        /// <summary>
        /// Returns the array of associated BaseEntityInfo objects that are returned in the response.
        /// </summary>
        public override BaseEntityInfo[] Infos
        {
            get
            {
                List<BaseEntityInfo> lst = new List<BaseEntityInfo>(); 
                // Messages whose Infos is null are skipped. The result keeps list order and is an
                // empty array, never null, when no message contributes.
                foreach (BaseAc825ProtocolMessage msg in lstLinkedMessages.Where(msg => msg.Infos != null))
                {
                    lst.AddRange(msg.Infos);
                }
                BaseEntityInfo[] arr = lst.ToArray();
                return arr;
            }
        }

        protected LinkedMessage(int id, int netid, int pnlid, IEnumerable<BaseAc825ProtocolMessage> arr) : base(id, netid, pnlid)
        {
            // Copies the sequence, so later changes to the caller's collection do not reach this
            // list. A null sequence throws.
            lstLinkedMessages = new List<BaseAc825ProtocolMessage>(arr);
        }

        protected LinkedMessage(int id, int netid,int pnlid = 238)
            : base(id, netid, pnlid)
        {
            lstLinkedMessages = new List<BaseAc825ProtocolMessage>();
        }
        
        /// <summary>
        /// Add a message to the linked message list.
        /// </summary>
        /// <param name="msg">Message to add.</param>
        public void AddMessage(BaseAc825ProtocolMessage msg)
        {
            // Appends at the tail, so messages pop in the order they were added.
            lstLinkedMessages.Add(msg);
        }

        /// <summary>
        /// Extarct the next message in the linked message list.
        /// </summary>
        /// <returns>The first message in the list.</returns>
        public BaseAc825ProtocolMessage PopLinkedMessage()
        {
            // An empty list yields null instead of throwing, so callers must check the result.
            if (lstLinkedMessages == null || lstLinkedMessages.Count == 0) return null;
            BaseAc825ProtocolMessage msg = lstLinkedMessages[0];
            // Removing from the front shifts every remaining element, costing time proportional to
            // the list length.
            lstLinkedMessages.RemoveAt(0);
            return msg;
        }

        /// <summary>
        /// Insert a message in the head of the list.
        /// </summary>
        /// <param name="msg">The message to be inserted.</param>
        public void PushToTopLinkedMessage(BaseAc825ProtocolMessage msg)
        {
            // The next PopLinkedMessage returns this message, ahead of everything already queued.
            lstLinkedMessages.Insert(0, msg);
        }
    }
}
