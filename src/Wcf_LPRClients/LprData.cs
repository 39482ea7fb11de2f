using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarenix.Musketeer.Server.ServiceReference1;
using Brarenix.Musketeer.Shared.RILShared;

namespace Wcf_LPRClients
{
    /// <summary>
    /// The LPR service that ServerRoot hosts: clients register under a name, and the plate data one of them sends is
    /// passed to every registered client's OnCallBack. A client whose channel fails is dropped.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LprData : ILprData
    {
        private readonly Dictionary<string, ILprDataCallback> dctClients = new Dictionary<string, ILprDataCallback>();

        public void RegisterClient(string name)
        {
            ILprDataCallback callback = OperationContext.Current.GetCallbackChannel<ILprDataCallback>();
            lock (dctClients)
            {
                dctClients[name ?? ""] = callback;
            }
            RILCommonDebug.DBG("LPR client registered: " + name, false);
        }

        public void SendLPRData(string[] args)
        {
            KeyValuePair<string, ILprDataCallback>[] clients;
            lock (dctClients)
            {
                clients = new List<KeyValuePair<string, ILprDataCallback>>(dctClients).ToArray();
            }
            foreach (var client in clients)
            {
                try
                {
                    client.Value.OnCallBack(args);
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                    lock (dctClients)
                    {
                        dctClients.Remove(client.Key);
                    }
                }
            }
        }
    }
}
