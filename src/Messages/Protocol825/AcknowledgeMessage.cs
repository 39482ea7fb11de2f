/*
 * Builds an acknowledgement message with the ACK command, a fixed priority, an empty payload and
 * no expected reply.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    sealed class AcknowledgeMessage : BaseAc825ProtocolMessage
   {
        public AcknowledgeMessage(int id,int netid) : base(id, netid) 
        {
            this.Command = AC215Commands.ACK; 
            this.ExpectedResponse = AC215Commands.NONE;
            this.Priority = 0x82;
            // An empty array rather than null, so the payload has zero length.
            Data = new byte[0];
        }
    }
}
