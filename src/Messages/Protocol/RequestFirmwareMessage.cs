namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    using Brarenix.Musketeer.Server.Messages.Protocol;
    using Brarenix.Musketeer.Shared.ACEntities;

    /// Class for the request firmware message.
    internal sealed class RequestFirmwareMessage : BaseAcProtocolMessage, IRequestFirmwareMessage, IMessage
    {
        /// Value indicating whether the command is supposed to save the cscounter.
        private bool saveCounter;

        /// Value indicating whether the message is sent after a firmware upgrade.
        private bool afterFirmwareUpgrade;

        /// Gets a value indicating whether the message should save the cscounter.  
        public bool SaveCounter
        {
            get { return saveCounter; }
            private set { saveCounter = value; }
        }

        /// Gets a value indicating whether the message is sent after a firmware upgrade.  
        public bool AfterFirmwareUpgrade
        {
            get { return afterFirmwareUpgrade; }
            private set { afterFirmwareUpgrade = value; }
        }

        /// Initializes a new instance of the  class.
        public RequestFirmwareMessage(int id, int netid, int pnlid,bool savecounter, bool afterfw)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.FirmwarePackage;
            this.ExpectedResponse = AC215Commands.FirmwarePackageResponse;
            // This request is sent with IsCRC false.
            this.IsCRC = false;
            // Both flags are kept only on the message object and never enter Data, so code
            // handling the message must read them from the properties.
            this.SaveCounter = savecounter ;
            this.AfterFirmwareUpgrade = afterfw ;
            this.Priority = 10;
            // The request carries no payload; the command code alone asks for the firmware
            // package.
            this.Data = new byte[0];
        }
    }
}
