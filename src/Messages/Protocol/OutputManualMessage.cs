/*
 * Builds the manual output command for a panel. The constructor records an operation type and a
 * minute/second timer for each output listed in the info, then packs all 16 outputs into four-byte
 * slots of the 64-byte data.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    using Brarenix.Musketeer.Server.Messages.Protocol;
    using Brarenix.Musketeer.Shared.ACEntities;

    /// Class for the output manual command message.
    internal sealed class OutputManualMessage : BaseAcProtocolMessage, IOutputManualMessage, IMessage
    {
        /// Number of outputs in a message.
        private const int NUMBER_OF_OUTPUTS = 16;

        /// The output operations.
        private readonly OutputOperation[] ouoOperations;

        /// Gets the  Operations.
        public OutputOperation[] Operations
        {
            get { return this.ouoOperations; }
        }

        /// Initializes a new instance of the  class.
        public OutputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.OutputManual;
            this.ExpectedResponse = AC215Commands.ManualResponse;
            this.Priority = 20;
            this.Infos = new[] { info };
            this.Data = new byte[64];

            this.ouoOperations = new OutputOperation[NUMBER_OF_OUTPUTS];

            // set specified output data
            foreach (int oux in info.arrId)
            {
                // Output ids are 1-based, so id 3 fills element 2, and an id outside 1..16 throws.
                // Outputs that are not listed keep zero values.
                this.ouoOperations[oux - 1].OpType = (OutputOperationType)info.iType;
                // Only the minute and second of the time are sent, so hours are dropped.
                this.ouoOperations[oux - 1].TimerMinutes = (byte)info.dtTime.Minute;
                this.ouoOperations[oux - 1].TimerSeconds = (byte)info.dtTime.Second;
            }

            // copy serialized data to actionMessage.data 
            for (int i = 0; i < NUMBER_OF_OUTPUTS && i < this.ouoOperations.Length; i++)
            {
                // Slot i starts at byte i*4. For example, output 3 (i=2) uses bytes 8, 10 and 11,
                // and byte 9 stays zero.
                this.Data[i << 2] = (byte)this.ouoOperations[i].OpType;
                this.Data[(i << 2) + 2] = this.ouoOperations[i].TimerMinutes;
                this.Data[(i << 2) + 3] = this.ouoOperations[i].TimerSeconds;
            }
        }
    }
}
