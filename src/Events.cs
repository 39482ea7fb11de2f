/*
 * Defines immutable event-argument types for server events: entity status changes, the end of a
 * linked message, maintenance jobs (clock sync, firmware, backup, export, database copy, event
 * clearing, import), modem and firmware-download status, link changes, Hlx panel commands and
 * HikVision camera commands. Every property has a private setter and is set only in a constructor.
 * Most types derive from ACCS.EntityEventArgs and pass (byte)0 to its constructor, with or without
 * entities. The Hlx types share one base that holds the command and ID.
 */
using System;
using System.Linq;

using Shared = Brarenix.Musketeer.Shared;
using ACCS = Brarenix.Musketeer.Shared.ACCSInterface;
using ACMRP = Brarenix.Musketeer.Server.Messages.Protocol;
using ACENT = Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
	#region new implementation
	/// <summary>
	/// Keeps the entity whose status changed in Info, while the earlier status byte prev goes to
	/// the base constructor.
	/// </summary>
	public sealed class StatusChangedEventArgs : Shared.ACEntities.EntityStatusChangedEventArgs
	{
		internal StatusChangedEventArgs( ACENT.BaseEntityInfo info, byte prev ) : base( prev )
		{
			Info = info;
		}

		internal ACENT.BaseEntityInfo Info { get; private set; }
	}

	/// <summary>
	/// Adds a Success flag to the message that the base constructor receives.
	/// </summary>
	public sealed class LinkedMessageFinishedEventArgs : AnswerAck80EventArgs
	{
		internal LinkedMessageFinishedEventArgs( ACMRP.BaseAcProtocolMessage msg, Boolean success ) : base( msg )
		{
			Success = success;
		}

		internal Boolean Success { get; private set; }
	}
	#endregion

	#region controlling the application and hardware
	internal sealed class UpdateTimeDateEventArgs : ACCS.EntityEventArgs
	{
		internal TimeSpan DiffWithServer { get; private set; }

		/// <summary>
		/// The base constructor takes BaseEntityInfo[], so the panel array is upcast with Cast and
		/// copied into a new array by ToArray. A null infos makes Cast throw ArgumentNullException
		/// before the base runs.
		/// </summary>
		internal UpdateTimeDateEventArgs( ACENT.BasePanelInfo[] infos, TimeSpan diff )
			: base( infos.Cast< ACENT.BaseEntityInfo >().ToArray(), (byte)0 )
		{
			// Holds the time offset relative to the server, as given by the caller.
			DiffWithServer = diff;
		}
	}

	internal sealed class FirmwareUpdateEventArgs : ACCS.EntityEventArgs
	{
		internal String Firmware { get; private set; }

		internal FirmwareUpdateEventArgs( ACENT.BaseEntityInfo info, String firm )
			: base( info, (byte)0 )
		{
			Firmware = firm;
		}
	}

	/// <summary>
	/// Holds a backup request: a target path, a periodic flag and, depending on the constructor,
	/// either a photo folder or a file prefix.
	/// </summary>
	internal sealed class BackupEventArgs : ACCS.EntityEventArgs
	{
		internal String BackupPath { get; private set; }
		internal Boolean Periodic { get; private set; }
		internal String PhotoFolder { get; private set; }
		internal String FilePrefefix { get; private set; }

		internal BackupEventArgs( String path, Boolean periodic ) : base( (byte)0 )
		{
			BackupPath = path;
			Periodic = periodic;
		}

		/// <summary>
		/// Chains to the two-argument constructor and then sets only PhotoFolder, so FilePrefefix
		/// stays null.
		/// </summary>
		internal BackupEventArgs( String path, Boolean periodic, String photofolder ) :
			this( path, periodic )
		{
			PhotoFolder = photofolder;
		}

		/// <summary>
		/// Differs from the PhotoFolder overload only in parameter order (String, String, Boolean).
		/// The second string becomes FilePrefefix, and PhotoFolder stays null.
		/// </summary>
		internal BackupEventArgs( String path, String filepref, Boolean periodic ) :
			this( path, periodic )
		{
			FilePrefefix = filepref;
		}
	}

	internal sealed class ExportEventArgs : ACCS.EntityEventArgs
	{
		internal String DBName { get; private set; }
		internal Boolean Denied { get; private set; }
		internal Boolean Granted { get; private set; }
		internal Boolean Recorded { get; private set; }

		/// <summary>
		/// Holds the target database name and three independent flags, all copied as given.
		/// </summary>
		internal ExportEventArgs( String dbname, Boolean denied, Boolean granted, Boolean recorded ) : base( (byte)0 )
		{
			DBName = dbname;
			Denied = denied;
			Granted = granted;
			Recorded = recorded;
		}
	}

	internal sealed class CopyDBEventArgs : ACCS.EntityEventArgs
	{
		internal String NewDB { get; private set; }

		internal CopyDBEventArgs( String newdb ) : base( (byte)0 )
		{
			NewDB = newdb;
		}
	}

	internal sealed class ClearEventsEventArgs : ACCS.EntityEventArgs
	{
		/// <summary>
		/// Until and Path are set only by the two-argument constructor. The parameterless one
		/// leaves them at default(DateTime) and null.
		/// </summary>
		internal DateTime Until { get; private set; }
		internal String Path { get; private set; }
		internal Boolean Scheduled { get; private set; }

		internal ClearEventsEventArgs( DateTime until, String path ) : base( (byte)0 )
		{
			Until = until;
			Path = path;
		}

		/// <summary>
		/// Marks the request as scheduled. The other constructor leaves Scheduled false, so a
		/// handler can use this flag to tell the two cases apart.
		/// </summary>
		internal ClearEventsEventArgs() : base( (byte)0 )
		{
			Scheduled = true;
		}
	}
	#endregion

	#region controlling the database
	internal sealed class ImportEventArgs : ACCS.EntityEventArgs
	{
		internal String BackupPath { get; private set; }
		internal Boolean ConfigOnly { get; private set; }
		internal Boolean NoMessage { get; private set; }

		/// <summary>
		/// Holds the backup path to import from, plus the ConfigOnly and NoMessage flags exactly as
		/// passed.
		/// </summary>
		internal ImportEventArgs( String path, Boolean configonly, Boolean nomessage ) : base( (byte)0 )
		{
			BackupPath = path;
			ConfigOnly = configonly;
			NoMessage = nomessage;
		}
	}
	#endregion

	#region communication with hardware
	public sealed class ModemCommandEventArgs : EventArgs
	{
		internal ModemCommandEventArgs( eModemStatus cmd )
		{
			Command = cmd;
		}

		internal eModemStatus Command { get; private set; }
	}

	public sealed class FirmwareProgrammingEventArgs : EventArgs
	{
		internal FirmwareProgrammingEventArgs( eDownloadFirmwareStatus status )
		{
			Status = status;
		}

		internal eDownloadFirmwareStatus Status { get; private set; }
	}

	internal sealed class LinkChangedEventArgs : ACCS.EntityEventArgs
	{
		internal LinkChangedEventArgs( ACENT.BaseEntityInfo entity, EntityAction action )
			: base( entity, (byte)0 )
		{
			Action = action;
		}

		/// <summary>
		/// Same as the single-entity overload but sends the whole array to the base, and both
		/// record the same Action.
		/// </summary>
		internal LinkChangedEventArgs( ACENT.BaseEntityInfo[] entities, EntityAction action )
			: base( entities, (byte)0 )
		{
			Action = action;
		}

		internal EntityAction Action { get; private set; }
	}

	/// <summary>
	/// Not sealed: each subclass below passes a fixed eHlxCommands value with the caller's ID, so a
	/// handler can switch on Command and then cast.
	/// </summary>
	internal class HlxCommandEventArgs : EventArgs
	{
		public HlxCommandEventArgs( eHlxCommands cmd, Int32 id )
		{
			Command = cmd;
			ID = id;
		}

		public eHlxCommands Command { get; private set; }
		public Int32 ID { get; private set; }
	}

	internal sealed class HlxSystemStatusEventArgs : HlxCommandEventArgs
	{
		public HlxSystemStatusEventArgs( Int32 id, TimeSpan ts )
			: base( eHlxCommands.SystemStatus, id )
		{
			Timespan = ts;
		}

		public TimeSpan Timespan { get; private set; }
	}

	internal sealed class HlxRemotePCActivationEventArgs : HlxCommandEventArgs
	{
		/// <summary>
		/// Keeps the activation type together with the zone and partition numbers. The values are
		/// not checked here.
		/// </summary>
		public HlxRemotePCActivationEventArgs( Int32 id, eRemoteActivationType type, Int32 zonenum, Int32 partnum )
			: base( eHlxCommands.RemotePCAcivation, id )
		{
			ActivationType = type;
			ZoneNumber = zonenum;
			PartitionNumber = partnum;
		}

		public eRemoteActivationType ActivationType { get; private set; }
		public Int32 ZoneNumber { get; private set; }
		public Int32 PartitionNumber { get; private set; }
	}

	internal sealed class HlxRestoreDefaultSettingsEventArgs : HlxCommandEventArgs
	{
		public HlxRestoreDefaultSettingsEventArgs( Int32 id, eHlxDefault defmode )
			: base( eHlxCommands.RestoreDefaultSettings, id )
		{
			DefaultMode = defmode;
		}

		public eHlxDefault DefaultMode { get; private set; }
	}

	#region HIKVISION
	internal sealed class HikVisionCommandEventArgs : EventArgs
	{
		/// <summary>
		/// Bundles the target camera, the command and a recording length. RecordingDuration is
		/// stored for every command.
		/// </summary>
		public HikVisionCommandEventArgs( ACENT.HikVisionCameraInfo info, eHikVisionCommand cmd, TimeSpan dur )
		{
			Info = info;
			Command = cmd;
			RecordingDuration = dur;
		}

		public ACENT.HikVisionCameraInfo Info { get; private set; }
		public eHikVisionCommand Command { get; private set; }
		public TimeSpan RecordingDuration { get; private set; }
	}
	#endregion
	#endregion
} /* namespace Brarenix.Musketeer.Server */
