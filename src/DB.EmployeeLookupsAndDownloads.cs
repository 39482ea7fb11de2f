/*
 * Exposes download-queue maintenance and employee lookups on the server's remotable DB object by
 * passing each call to the DownloadDB or EmployeesDB singletons. Each public method first calls
 * SetThreadPriorityAndCulture outside its try block, then does its work inside a try that logs any
 * exception through RILCommonDebug.ErrorLog instead of rethrowing it. Writes are serialized on the
 * shared objUpdateLock, while reads take no lock. A lookup that throws calls itself again with the
 * same arguments when GetCallerFunction reports different entries for depths 1 and 2, and
 * otherwise returns null, 0 or false. Inserting a download raises DownloadInserted after the lock
 * is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Brarenix.Musketeer.Server.ACDAL;
using System.Timers;
using System.Linq;
using System.Windows.Forms;
using System.Resources;
using System.ServiceModel;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.VitraxLib;


namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage,
                                INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader,
                                IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel,
                                IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField,
                                IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer,
                                ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter,
                                IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming,
                                IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting,
                                IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup,
                                IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule,
                                ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData,
                                IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus,
                                IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle,
                                IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel,
                                IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {
        #region IDownload

        // Stores the download entry under objUpdateLock, then passes the same info object, wrapped
        // in EntityEventArgs, to DownloadInserted subscribers. If the store throws, the exception
        // is logged and no event is raised, so subscribers only hear about inserts that returned
        // normally.
        public void InsertDownload( DownloadInfo info )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.InsertDownload( info );
                }
                // Raised after leaving the lock so that handler code does not hold up other
                // writers waiting on objUpdateLock. An exception thrown by a handler lands in the
                // catch below and is only logged.
                RaiseDownloadInserted( this, new EntityEventArgs( info ) );
            }
            catch ( Exception errormsg )
            {
                // Failures are swallowed here. The caller gets no sign that the insert or the
                // notification did not happen.
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // Removes one download entry by id under the update lock. Errors are logged and not
        // rethrown.
        public void DeleteDownload( int id )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.DeleteDownload( id );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // Clears both the pending and the failed download entries of one panel within a single
        // lock hold, so no other write guarded by objUpdateLock can run between the two deletes.
        // If the first delete throws, the second is skipped and only the log records it.
        public void DeleteDownloadByPanel( int id )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.DeleteDownloadByPanel( id );
                    DownloadDB.Instance.DeleteDownloadFailedByPanel( id );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // Uses the same two-step clear as DeleteDownloadByPanel, keyed by network id. Pending
        // entries are removed first, then failed ones, both under one lock hold.
        public void DeleteDownloadByNetwork( int id )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.DeleteDownloadByNetwork( id );
                    DownloadDB.Instance.DeleteDownloadFailedByNetwork( id );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }


        // Moves the downloads of one network to the failed set through DownloadDB.
        // MoveDownloadsFromFailed(int) takes the same network id to move them back.
        public void MoveDownloadsToFailed( int idnet )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.MoveDownloadsToFailed( idnet );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // Single-entry variant, keyed by download id rather than by network or panel.
        public void MoveDownloadToFailed( int iddwn )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.MoveDownloadToFailed( iddwn );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // Panel-scoped variant. MoveDownloadsOfPanelFromFailed takes the same panel id for the
        // reverse move.
        public void MoveDownloadsOfPanelToFailed( int idpnl )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.MoveDownloadsOfPanelToFailed( idpnl );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }


        // Reverse of MoveDownloadsToFailed for one network. It runs under the same lock, so it
        // cannot interleave with a concurrent move to failed.
        public void MoveDownloadsFromFailed( int idnet )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.MoveDownloadsFromFailed( idnet );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // Overload with no id, passed to DownloadDB without any network or panel argument.
        public void MoveDownloadsFromFailed()
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.MoveDownloadsFromFailed();
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }


        // Panel-scoped reverse move. Like the other void writes, a failure is only logged.
        public void MoveDownloadsOfPanelFromFailed( int idpnl )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    DownloadDB.Instance.MoveDownloadsOfPanelFromFailed( idpnl );
                }
            }
            catch ( Exception errormsg )
            {
                RILCommonDebug.ErrorLog( errormsg );
            }
        }

        // The explicit accessors route subscriptions to the downloadInserted delegate field that
        // RaiseDownloadInserted reads. Using += and -= on a delegate produces a new delegate
        // instance rather than changing the old one.
        public event EventHandler<EntityEventArgs> DownloadInserted
        {
            add { downloadInserted += value; }
            remove { downloadInserted -= value; }
        }

        private void RaiseDownloadInserted( object sender, EntityEventArgs e )
        {
            // Copying the field to a local first means a subscriber removed between the null check
            // and the call cannot cause a null reference. The local keeps the invocation list as
            // it was when read.
            var handler = downloadInserted;

            if ( handler != null ) handler( sender, e );
        }



        #endregion

        #region IEmployee

        // Reads without objUpdateLock. When the lookup throws, the error is logged and the method
        // calls itself with the same arguments only if GetCallerFunction reports different entries
        // for depths 1 and 2. Otherwise it returns null, so a null result can come from a failed
        // read.
        public EmployeeInfo GetEmployeeByNumber( int empnum, bool pic )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeeByNumber( empnum, pic );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                // This comparison decides whether a retry happens. The retried call repeats the
                // same check if it fails too, so any change here changes how many attempts are
                // made.
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeeByNumber( empnum, pic );

                return null;
            }
        }

        // On failure after the retry check this returns 0, so a 0 result can come from a failed
        // read as well as from the data.
        public int GetEmployeesByAccessGroup( int agID )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesByAccessGroup( agID );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesByAccessGroup( agID );

                return 0;
            }
        }

        //CAR PARKING
        public int GetEmployeesByCarParkingGroup( int agID )
        {
            // Uses the same log, retry check and 0 fallback as GetEmployeesByAccessGroup, keyed by
            // the car-parking group id passed as agID.
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesByCarParkingGroup( agID );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesByCarParkingGroup( agID );

                return 0;
            }
        }

        // Card-and-card-group variant of the same lookup. The parameter keeps the agID name but
        // goes straight to GetEmployeesByCardAndCardGroup.
        public int GetEmployeesByCardAndCardGroup( int agID )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesByCardAndCardGroup( agID );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesByCardAndCardGroup( agID );

                return 0;
            }
        }

        // Returns the array from EmployeesDB.GetEmployeesColor, or null after a failed read and
        // retry check. Callers iterating the result need a null check.
        public EmployeeInfo[] GetEmployeesColor()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesColor();
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesColor();

                return null;
            }
        }

        // The PIN is forwarded as given. This layer does no trimming or validation, so a null or
        // empty pin reaches EmployeesDB unchanged.
        public EmployeeInfo GetEmployeeByPIN( string pin )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeeByPIN( pin );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeeByPIN( pin );

                return null;
            }
        }

        // Returns the stored picture bytes for the user id, or null when the read fails. No lock
        // is taken here, although UpdateEmployeePictureById takes objUpdateLock.
        public byte[] GetEmployeePictureByID( int UserId )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeePictureByID( UserId );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeePictureByID( UserId );

                return null;
            }
        }

        // Write path for the picture, serialized with the other updates. No retry is attempted,
        // and a failure is only logged, so the caller is not told the picture was not saved.
        public void UpdateEmployeePictureById( int UserId, byte[] bytePic )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    EmployeesDB.Instance.UpdateEmployeePictureById( UserId, bytePic );
                }
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
            }
        }

        // Both bounds are Int64 and are passed as given, with no check here that from is not
        // greater than to.
        public Boolean EmpNumRangeExist( Int64 from, Int64 to )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.EmpNumRangeExist( from, to );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    if ( EmpNumRangeExist( from, to ) )
                        return true;

                return false;
            }
        }

        // Card lookups are keyed by both the card number and the site code, passed unchanged to
        // EmployeesDB.
        public EmployeeInfo GetEmployeeByCardNum( ulong card, short site )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeeByCardNum( card, site );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeeByCardNum( card, site );

                return null;
            }
        }

        // Lookup by company number, with the same retry check and null fallback.
        public EmployeeInfo GetEmployeeByCompanyNum( int com )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeeByCompanyNum( com );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeeByCompanyNum( com );

                return null;
            }
        }

        // Parameterless overload. The overload below passes orderByLastName and desc through to
        // EmployeesDB.
        public EmployeeInfo[] GetEmployees()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return EmployeesDB.Instance.GetEmployees();
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployees();

                return null;
            }
        }

        // Ordering flags are forwarded untouched. On failure the retry reuses the same flags, so a
        // retried result keeps the requested order.
        public EmployeeInfo[] GetEmployees( Boolean orderByLastName, Boolean desc )
        {
            SetThreadPriorityAndCulture();

            try
            {
                return EmployeesDB.Instance.GetEmployees( orderByLastName, desc );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployees( orderByLastName, desc );

                return null;
            }
        }

        // All twelve filter values, including byand and UserFilter, are forwarded unchanged. How
        // each value narrows the result, and how byand combines them, is decided by
        // EmployeesDB.GetEmployeesByFilter and not here.
        public EmployeeInfo[] GetEmployeesByFilter( String firstname, String lastname, int usernumber, ulong cardnumber, string pincode,
            int accessgroup, int reader, Boolean byand, String iden, int cardandcard, int carpark, eUserFilter UserFilter )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesByFilter( firstname, lastname, usernumber, cardnumber, pincode, accessgroup, reader, byand, iden, cardandcard, carpark, UserFilter );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                // The retry repeats the full argument list in the same order. Adding a parameter
                // means updating both calls.
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesByFilter( firstname, lastname, usernumber, cardnumber, pincode, accessgroup, reader, byand, iden, cardandcard, carpark, UserFilter );

                return null;
            }
        }

        // Department lookup. It returns null on failure, the same as the other array lookups.
        public EmployeeInfo[] GetEmployeesByDep( int dep )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesByDep( dep );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesByDep( dep );

                return null;
            }
        }

        // Returns the sequence for a download id and a panel id as produced by EmployeesDB. If
        // that sequence is evaluated lazily, errors raised while enumerating it occur at the
        // caller, outside this try block.
        public IEnumerable<EmployeeInfo> GetEmployeesByDownloadId( int dwn, int pnl )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesByDownloadId( dwn, pnl );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetEmployeesByDownloadId( dwn, pnl );

                return null;
            }
        }

        // Asks EmployeesDB for a free employee company number. A 0 from here can come from a
        // failed read.
        public int GetFreeEmpCompany()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetFreeEmpCompany();
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetFreeEmpCompany();

                return 0;
            }
        }

        // Second variant of the free company number query, with the same 0 fallback on failure.
        public int GetFreeEmpCompanySecond()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetFreeEmpCompanySecond();
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetFreeEmpCompanySecond();

                return 0;
            }
        }

        // The start value is forwarded unchanged. The search rules belong to
        // EmployeesDB.GetMinEmpCompanyFree, and a failure yields 0.
        public int GetMinEmpCompanyFree( int start )
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetMinEmpCompanyFree( start );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetMinEmpCompanyFree( start );

                return 0;
            }
        }
        #endregion
        #region HLXPanel
        //get HLX User
        public EmployeeInfo GetUserByPanel( int usr, int pnl )
        {
            // Looks up a user by user number and panel id, with the same log, retry check and null
            // fallback as the employee lookups above.
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetUserByPanel( usr, pnl );
            }
            catch ( Exception errmsg )
            {
                RILCommonDebug.ErrorLog( errmsg );
                if ( RILCommonDebug.GetCallerFunction( 1 ) != RILCommonDebug.GetCallerFunction( 2 ) )
                    return GetUserByPanel( usr, pnl );

                return null;
            }
        }
        #endregion
    }
}
