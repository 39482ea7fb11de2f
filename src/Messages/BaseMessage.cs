using System;

using Brarenix.Musketeer.Shared.ACCSInterface;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Base class for all messages
    /// </summary>

    // HLXSupport
    public abstract class BaseMessage
    {
        #region Fields

        private int iPriority;
        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        private DateTime dCreated;

        #endregion

        #region Properties

        /// <summary>
        /// 100 - the highest priority
        /// 1000 - the lowest priority
        /// </summary>
        protected internal int Priority
        {
            get { return iPriority; }
            set { iPriority = value; }
        }

        public DateTime Created
        {
            get { return dCreated; }
            // ReSharper disable once UnusedMember.Local
            private set { dCreated = value; }
        }
        #endregion

        #region Constructor

        protected BaseMessage()
        {
            // New messages start at the lowest priority, 1000; lower numbers rank higher, down to
            // 100.
            Priority = 1000;
            // Local time, not UTC.
            Created = DateTime.Now;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return GetType().Name;
        }

        #endregion
    }

    /// <summary>
    /// Base class for messages which are started as a separated task in <see cref="DB"/>.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal abstract class BaseDbMessage
    {
        #region Fields

        /// <summary>
        /// Each subclass sets this in its constructor; if one does not, Action reports the enum's
        /// default value.
        /// </summary>
        protected eDataBaseAction dbaAction;
        // ReSharper disable once InconsistentNaming
        private readonly DateTime dRun = new DateTime(0);

        // ReSharper disable once UnusedMember.Local - Inherited from.
        public DateTime RunTime
        {
            get { return dRun; }
        }
        #endregion

        #region Ctor

        protected BaseDbMessage()
        {
        }

        /// <summary>
        /// Only way to set RunTime; the parameterless constructor leaves it at zero ticks, which is
        /// DateTime.MinValue.
        /// </summary>
        protected BaseDbMessage(DateTime date)
        {
            dRun = date;
        }

        #endregion

        #region Methods

        // ReSharper disable once MemberCanBeProtected.Global
        internal virtual void Run()
        {
        }

        internal eDataBaseAction Action
        {
            get { return dbaAction; }
        }

        public override string ToString()
        {
            // Includes the action name, so a periodic backup prints "BackupDbMessage
            // PeriodicBackup".
            return GetType().Name + " " + Action;
        }

        #endregion
    }
}
