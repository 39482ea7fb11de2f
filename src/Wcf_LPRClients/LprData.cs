using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Brarenix.Musketeer.Server.ServiceReference1;
using Brarenix.Musketeer.Shared.RILShared;

namespace Wcf_LPRClients
{
    /// <summary>
    /// The LPR service that ServerRoot hosts: clients register under a name, and the plate data one of them sends is
    /// passed to every registered client's OnCallBack. A client whose channel fails is dropped. An instance per call and
    /// the clients kept static: Mono opens a single instance's context lazily, and the first requests race to open it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LprData : ILprData
    {
        /// <summary>
        /// This is static because every call gets a new LprData instance. All access locks on the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, ILprDataCallback> dctClients = new Dictionary<string, ILprDataCallback>();

        public void RegisterClient(string name)
        {
            ILprDataCallback callback = OperationContext.Current.GetCallbackChannel<ILprDataCallback>();
            lock (dctClients)
            {
                // A null name is kept under "". Registering an existing name again replaces that
                // client's channel.
                dctClients[name ?? ""] = callback;
            }
            RILCommonDebug.DBG("LPR client registered: " + name, false);
        }

        public void SendLPRData(string[] args)
        {
            KeyValuePair<string, ILprDataCallback>[] clients;
            lock (dctClients)
            {
                // The callbacks run on a copy, outside the lock, so a slow client does not block
                // registration or other senders.
                clients = new List<KeyValuePair<string, ILprDataCallback>>(dctClients).ToArray();
            }
            foreach (var client in clients)
            {
                try
                {
                    // The sending client is not excluded; it receives its own data too.
                    client.Value.OnCallBack(args);
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                    lock (dctClients)
                    {
                        ILprDataCallback current;
                        // The entry is removed only if it still holds the failed channel. A client
                        // that registered again under the same name meanwhile keeps its new
                        // channel.
                        if (dctClients.TryGetValue(client.Key, out current) && ReferenceEquals(current, client.Value))
                            dctClients.Remove(client.Key);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mono's message formatter makes an operation's serializers on its first request without a lock, and the first
    /// requests that arrive at once corrupt it: the service reads each operation's requests one at a time. A behavior of
    /// the program's configuration (readOneAtATime), since Mono takes no service behavior from attributes but its own.
    /// </summary>
    public sealed class ReadOneAtATime : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher channel in host.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                    foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                        operation.Formatter = new LockedFormatter(operation.Formatter);
        }

        private sealed class LockedFormatter : IDispatchMessageFormatter
        {
            private readonly IDispatchMessageFormatter formatter;

            public LockedFormatter(IDispatchMessageFormatter formatter) { this.formatter = formatter; }

            /// <summary>
            /// The lock is on the wrapped formatter, so operations that share one formatter are
            /// also serialized together.
            /// </summary>
            public void DeserializeRequest(Message message, object[] parameters) { lock (formatter) formatter.DeserializeRequest(message, parameters); }

            public Message SerializeReply(MessageVersion version, object[] parameters, object result) { lock (formatter) return formatter.SerializeReply(version, parameters, result); }
        }
    }

    /// <summary>The configuration's element of ReadOneAtATime.</summary>
    public sealed class ReadOneAtATimeElement : BehaviorExtensionElement
    {
        /// <summary>
        /// The configuration needs both members to register the extension and build the behavior
        /// from readOneAtATime.
        /// </summary>
        public override Type BehaviorType => typeof(ReadOneAtATime);

        protected override object CreateBehavior() => new ReadOneAtATime();
    }
}
