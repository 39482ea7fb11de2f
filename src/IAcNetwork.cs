/*
 * Declares the contract for an access-control network, built on INetworkBase. It lists the events
 * raised for panel answers, download and firmware progress, and panel detection and failure. It
 * also exposes the panels it holds, with download and upgrade counters, and the calls that add
 * requests for a panel id. The Add calls report their outcome as a bool, and UpdatePanel passes
 * new panel details in. GetNetInfo lets a panel read its network's info through a delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    public delegate void ContinuePoolingDelegate(bool res);

    /// <summary>
    /// The out modifier makes the delegate covariant, so a GetNetInfo&lt;NetworkInfo&gt;, as Panel
    /// receives, also fits where a GetNetInfo&lt;BaseNetworkInfo&gt; is expected.
    /// </summary>
    internal delegate TNetworkInfo GetNetInfo<out TNetworkInfo>() where TNetworkInfo : BaseNetworkInfo;
    internal interface IAcNetwork : INetworkBase
    {
        event EventHandler<AnswerAck80EventArgs> AnswerAck80;
        event EventHandler<AnswerEventsEventArgs> AnswerEvents;
        event EventHandler<AnswerFirmVerEventArgs> AnswerFirmVer;
        event EventHandler<AnswerFirmwareEventArgs> AnswerFirmwareAck;
        event EventHandler<AnswerTimeEventArgs> AnswerTime;
        event EventHandler<AnswerUsersStatusEventArgs> AnswerUsersStatus;

        event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged;

        event EventHandler<EventNumChangedEventArgs> EventNumChanged;
        event EventHandler<FirmwareProgrammingEventArgs> FirmwareProgrammingStatus;
        event EventHandler<LinkedMessageFinishedEventArgs> LinkedMessageFinished;
        event EventHandler<ManualOperationStateEventArgs> ManualOperationState;
        event EventHandler<EventArgs> NetworkFailed;
        event EventHandler<PanelDetectedEventArgs> PanelDetected;
        event EventHandler<PanelFailedEventArgs> PanelFailed;
        event EventHandler<EntityEventArgs> PanelFailCanceled;

        event EventHandler<StatusChangedEventArgs> PanelStatusChanged;

        event EventHandler<TimeOutNowEventArgs> TimeOutNow;
        event EventHandler<TransportStateEventArgs> TransportState;
        event EventHandler<FullUploadEventArgs> FullUploadStatus;

        /// <summary>
        /// Info can be replaced through the interface, while Panels is read-only and has its own
        /// PanelsUpdated event.
        /// </summary>
        BaseNetworkInfo Info { get; set; }

        event EventHandler<EventArgs> PanelsUpdated;
        IEnumerable<IPanel> Panels { get; }
        /// <summary>
        /// Panel keeps counters with the same names as DownloadsNum, UpgradeMessages and
        /// TotalUpgradeMessages, and its CalculateMessages rebuilds them from its message queue.
        /// </summary>
        long DownloadsNum { get; }
        int UpgradePanels { get; }

        /// <summary>
        /// Gets the number of message needed to upgrade.
        /// </summary>
        long UpgradeMessages { get; }
        /// <summary>
        /// Gets the total number of messages needed to upgrade.
        /// </summary>
        /// <value>The total number of messages that upgrade need.</value>
        long TotalUpgradeMessages { get; }

        /// <summary>
        /// Looks up a panel by an int id, the same kind of id that the pnlid parameters of the Add
        /// calls take.
        /// </summary>
        IPanel this[int id] { get; }

        void UpdateTimeDate();
        void StopPooling(bool p);
        void StartPooling();


        void AddGlobalAntipass(GlobalAntipUserSlotInfo info);
        /// <summary>
        /// AddMessage takes one DownloadInfo and AddMessages takes an array. Every Add call except
        /// AddGlobalAntipass answers with a bool.
        /// </summary>
        bool AddMessage(DownloadInfo dwn);
        bool AddMessages(DownloadInfo[] dwn);
        bool AddFirmwareRequest(int pnlid, bool isdouble);

        bool AddUpdateTime(int pnlid, bool automatic);
        bool AddRequestTime(int pnlid);
        bool AddManualOperation(ManualOperaionInfo manual, int pnlid);

        bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb);
        bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc);
        bool AddFirmwareUpgrade(int pnlid, string firmware);

        void ChangeLanguage(LanguageChangedEventArgs args);
        void ReadIniSettings();
        /// <summary>
        /// Update panelInfo in network
        /// </summary>
        /// <param name="info">Panel with detail to update</param>
        void UpdatePanel(BasePanelInfo info);
    }
}
