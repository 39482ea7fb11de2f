namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    using Brarenix.Musketeer.Server.Messages.Protocol;
    using Brarenix.Musketeer.Shared.ACEntities;

    /// Class for the Reader Manual command message.
    internal sealed class ReaderManualMessage : BaseAcProtocolMessage, IReaderManualMessage, IMessage
    {
        /// Reader operations info for each reader.
        private readonly ReaderOperation[] rdoOperations;

        /// Gets the  Operations.
        public ReaderOperation[] Operations
        {
            get { return this.rdoOperations; }
        }

        /// Initializes a new instance of the  class.
        public ReaderManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.ReadersManual;
            this.ExpectedResponse = AC215Commands.ManualResponse;
            this.Priority = 60;
            this.Infos = new[] { info };
            this.Data = new byte[16];

            this.rdoOperations = new ReaderOperation[8];
            var selOperations = new ReaderSelection[8];

            // set specified reader data
            foreach (int rdx in info.arrId)
            {
                // Reader ids are 1-based and must lie in 1..8; unlisted readers stay zero in both
                // arrays.
                this.rdoOperations[rdx - 1] = (ReaderOperation)info.iType;
                selOperations[rdx - 1] = (ReaderSelection)info.iMode;
            }

            // copy serialized data to actionMessage.data 
            for (int i = 0; i < 8 && i < this.rdoOperations.Length && i < selOperations.Length; i++)
            {
                // Two bytes per reader, operation then selection (8 × 2 = 16); reader 5 (i = 4)
                // writes bytes 8 and 9.
                this.Data[i << 1] = (byte)this.rdoOperations[i];
                this.Data[(i << 1) + 1] = (byte)selOperations[i];
            }
        }
    }
}
