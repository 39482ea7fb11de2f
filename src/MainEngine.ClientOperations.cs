/*
 * Event handlers for the engine that turn client notifications into work for loaded networks,
 * panels, ViTrax servers and the remoting layer. Most handlers find the network in dctNetworks by
 * IdNetwork and the panel by IdHardware, then queue a command; a lookup that misses is skipped
 * without any message. The database and server operations store one message object in bdmDbWork
 * and then call StopEngine; a later request replaces whatever message the field holds. Every
 * handler catches all exceptions and passes them to RILCommonDebug.ErrorLog, so none is rethrown
 * to the event source.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server
{
	internal sealed partial class MainEngine
	{
		#region events

		/// <summary>
		/// Any args.ent that is not a BasePanelInfo is ignored, as is an unknown network id.
		/// </summary>
		private void OnReadersUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo info = args.ent as BasePanelInfo;
				if (info != null)
				{
					RILCommonDebug.DBG("OnReadersUpdated " + info.IdNetwork + "-" + info.IdHardware);
					if (this.dctNetworks.ContainsKey(info.IdNetwork))
					{
						IAcNetwork network = this.dctNetworks[info.IdNetwork];
						// The network indexer result is null-checked, so an unknown hardware id on
						// a loaded network does nothing.
						IPanel panel = network[info.IdHardware];
						if (panel != null)
						{
							panel.UpdateReaders();
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Same lookup chain as OnReadersUpdated, but refreshes the panel's outputs.
		/// </summary>
		private void OnOutputsUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo info = args.ent as BasePanelInfo;
				if (info != null)
				{
					RILCommonDebug.DBG("OnOutputsUpdated " + info.IdNetwork + "-" + info.IdHardware);
					if (this.dctNetworks.ContainsKey(info.IdNetwork))
					{
						IAcNetwork network = this.dctNetworks[info.IdNetwork];
						IPanel panel = network[info.IdHardware];
						if (panel != null)
						{
							panel.UpdateOutputs();
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnCamerasUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnCamerasUpdated");
				// entArr can mix NetworkInfo and ViTraxServerInfo items; each one reloads its
				// camera list from the database by its own ID.
				foreach (BaseEntityInfo info in args.entArr)
				{
					if (info is NetworkInfo)
					{
						// Only networks whose concrete type is Network can take cameras; other
						// IAcNetwork implementations are skipped.
						if (this.dctNetworks.ContainsKey(info.ID) && this.dctNetworks[info.ID] is Network)
						{
							((Network)this.dctNetworks[info.ID]).UpdateCameras(DB.Instance.GetCameraViTraxByNetworkId(info.ID));
						}
					}
					else if (info is ViTraxServerInfo)
					{
						if (this.dctVitrax.ContainsKey(info.ID))
						{
							this.dctVitrax[info.ID].UpdateCameraInfos(DB.Instance.GetCameraViTraxByVitraxServerId(info.ID));
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

        private void OnDownloadInserted(object sender, EntityEventArgs args)
		{
			try
			{
                // OfType drops elements that are not DownloadInfo, including nulls, so mixed
                // arrays do not throw here.
                var infoes = Enumerable.OfType<DownloadInfo>(args.entArr);
                // Downloads with a zero panel or network id are discarded, and grouping gives each
                // network one AddMessages call; for downloads on networks 3, 3 and 5 that is two
                // calls, the first carrying two items.
                foreach (var group in infoes.Where(info => info != null && info.IdPanel != 0 &&
					info.IdNetwork != 0).GroupBy(info => info.IdNetwork))
				{
					RILCommonDebug.DBG("OnDownloadInserted " + group.Key);
					if (this.dctNetworks.ContainsKey(group.Key))
					{
						IAcNetwork network = this.dctNetworks[group.Key];
						// A rejected batch is only logged with its command names; the downloads
						// are not queued again.
						if (!network.AddMessages(group.ToArray()))
						{
							RILCommonDebug.DBG("Can't add download to " + network.Info.tDesc + ": " + string.Join(",",
								group.Select(d => d.eCommand.ToString()).ToArray()));
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnUpdateTimeDate(object sender, UpdateTimeDateEventArgs args)
		{
			try
			{
				// Cast throws on the first element that is not a BasePanelInfo; since the sequence
				// is lazy, panels before it are already processed and the rest are abandoned in
				// the catch.
				var infoes = Enumerable.Cast<BasePanelInfo>(args.entArr);
				foreach (var info in infoes.Where(info =>
					this.dctNetworks.ContainsKey(info.IdNetwork)))
				{
					IAcNetwork network = this.dctNetworks[info.IdNetwork];
					IPanel panel = network[info.IdHardware];
					if (panel != null)
					{
						// The offset from server time is stored as ticks and persisted before the
						// time update is queued for that panel.
						panel.BaseInfo.lTimespanTicks = args.DiffWithServer.Ticks;
						DB.Instance.UpdatePanel(panel.BaseInfo, true, false);
						network.AddUpdateTime(info.IdHardware, false);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnRequestUserStatus(object sender, EntityEventArgs args)
		{
			try
			{
			    var infoes = Enumerable.Cast<BasePanelInfo>(args.entArr);
			    foreach (var info in infoes.Where(info =>
					this.dctNetworks.ContainsKey(info.IdNetwork)))
				{
					// Each panel gets a one-element slot list, found from the user id in args.id
					// and that panel's ID.
					this.dctNetworks[info.IdNetwork].AddRequestUserStatus(info.IdHardware,
						new int[] { DB.Instance.GetSlotUserById(args.id, info.ID) }, false);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnRequestTimeDate(object sender, EntityEventArgs args)
		{
			try
			{
				var infoes = Enumerable.Cast<BasePanelInfo>(args.entArr);
				foreach (var info in infoes.Where(info =>
					this.dctNetworks.ContainsKey(info.IdNetwork)))
				{
					// Queues a time request for each panel whose network is loaded; others are
					// passed over.
					this.dctNetworks[info.IdNetwork].AddRequestTime(info.IdHardware);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnMassManualOperation(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnMassManualOperation");
				foreach (ManualOperaionInfo operInfo in Enumerable.Cast<ManualOperaionInfo>(args.entArr))
				{
					// The panel is loaded from the database by IdPanel rather than taken from the
					// args; a null result or an unloaded network skips only that operation.
					BasePanelInfo panelInfo = DB.Instance.GetPanelsById(operInfo.IdPanel);
					if ((panelInfo != null) && this.dctNetworks.ContainsKey(panelInfo.IdNetwork))
					{
						dctNetworks[panelInfo.IdNetwork].AddManualOperation(operInfo, panelInfo.IdHardware);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnFirmwareUpdate(object sender, FirmwareUpdateEventArgs args)
		{
			try
			{
				BasePanelInfo info = args.ent as BasePanelInfo;
				// A panel with network id 0 is ignored before the dictionary lookup.
				if ((info != null) && (info.IdNetwork != 0))
				{
					RILCommonDebug.DBG("OnFirmwareUpdate " + info.IdNetwork + "-" + info.IdHardware);
					if (this.dctNetworks.ContainsKey(info.IdNetwork))
					{
						dctNetworks[info.IdNetwork].AddFirmwareUpgrade(info.IdHardware, args.Firmware);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnBackup(object sender, BackupEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnBackup");
				// The message is stored before StopEngine is called, so it is already set when the
				// engine begins stopping.
				this.bdmDbWork = new BackupDbMessage(args.BackupPath, args.Periodic, args.FilePrefefix);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnExport(object sender, ExportEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnExport");
                // Carries the target name and the denied, granted and recorded flags from the
                // args.
                this.bdmDbWork = new ExportDBMessage(args.DBName, args.Denied, args.Granted, args.Recorded);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnImport(object sender, ImportEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnImport");
				this.bdmDbWork = new ImportDbMessage(args.BackupPath, args.ConfigOnly, args.NoMessage);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnImportOld(object sender, BackupEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnImportOld");
				// Unlike the other import messages, this one is also given the remoting server.
				this.bdmDbWork = new ImportOldDbMessage(args.BackupPath, args.PhotoFolder, this.srvRemoting);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnImportEarlier(object sender, BackupEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnImportEarlier");
				this.bdmDbWork = new ImportEarlierDbMessage(args.BackupPath, args.PhotoFolder);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnClear(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnClear");
				// Takes no arguments; the request itself is the whole instruction.
				this.bdmDbWork = new ClearDbMessage();
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnRestart(object sender, EventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnRestart");
				// A restart goes through the same store-then-stop path as the database operations.
				this.bdmDbWork = new RestartServerMessage();
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnShrink(object sender, EventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnShrink");
				this.bdmDbWork = new ShrinkDBMessage();
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnCopyDB(object sender, CopyDBEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnCopyDB");
				this.bdmDbWork = new CopyDBMessage(args.NewDB);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnClearEvents(object sender, ClearEventsEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnClearEvents");
				// Carries the cutoff, the path and the scheduled flag from the args.
				this.bdmDbWork = new ClearEventsDbMessage(args.Until, args.Path, args.Scheduled);
				StopEngine();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnBackupUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnBackupUpdated");
				// Replaces the whole schedule array; elements that are not BackupInfo are dropped,
				// so an array with none clears it.
				this.infNextBackups = Enumerable.OfType<BackupInfo>(args.entArr).ToArray<BackupInfo>();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnModemInitialize(object sender, EntityEventArgs args)
		{
			try
			{
				NetworkInfo info = args.ent as NetworkInfo;
				if (info != null)
				{
					// The id is forced to 0 and the type to MODEM, so the key checked below is
					// always 0 and an existing entry under 0 blocks a second initialize.
					info.ID = 0;
					info.bEnabled = true;
					info.wType = eNetworkType.MODEM;
					// Because of the reset above, this always logs 0.
					RILCommonDebug.DBG("OnModemInitialize " + info.ID);
					if (!this.dctNetworks.ContainsKey(info.ID))
					{
						Network network = AddNetwork(info);
						network.SetModemCommand(ModemCommand.Initialize);
					}
				}
				// Status is sent even when args.ent was not a NetworkInfo or no network was added.
				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnModemConnect(object sender, EntityEventArgs args)
		{
			try
			{
				NetworkInfo info = args.ent as NetworkInfo;
				// Id 0 is rejected here, while OnModemInitialize always uses id 0.
				if ((info != null) && (info.ID != 0))
				{
					RILCommonDebug.DBG("OnModemConnect " + info.ID);
					if (this.dctNetworks.ContainsKey(info.ID))
					{
						Network network = this.dctNetworks[info.ID] as Network;
						if (network != null)
						{
							// ManualModem is set before the connect command is queued;
							// OnModemDisconnect does not reset it.
							network.ManualModem = true;
							network.SetModemCommand(ModemCommand.Connect);
						}
					}
				}
				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnModemDisconnect(object sender, EntityEventArgs args)
		{
			try
			{
				NetworkInfo info = args.ent as NetworkInfo;
				if ((info != null) && (info.ID != 0))
				{
					RILCommonDebug.DBG("OnModemDisconnect " + info.ID);
					if (this.dctNetworks.ContainsKey(info.ID))
					{
						Network network = this.dctNetworks[info.ID] as Network;
						if (network != null)
						{
							// Only networks whose concrete type is Network take modem commands.
							network.SetModemCommand(ModemCommand.Disconnect);
						}
					}
				}
				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnFullStop(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnFullStop");
				// The engine is stopped first, then the remoting channel is closed; the cast
				// throws if srvRemoting is not a CommBase, which the catch logs.
				StopEngine();
				((CommBase)this.srvRemoting).Close();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnAlarmUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnAlarmUpdated");
				// The entity is forwarded unchanged to remoting clients.
				this.srvRemoting.FireAlarmsEventUpdated(args.ent);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnAntipassUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnAntipassUpdated");
				// Same pass-through as OnAlarmUpdated, for antipassback data.
				this.srvRemoting.FireAntipassEventUpdated(args.ent);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnVitraxServerInserted(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnVitraxServerInserted");
				// The key is args.id, but the server is built from args.ent; the cast throws if
				// ent is not a ViTraxServerInfo.
				if (!this.dctVitrax.ContainsKey(args.id))
				{
					AddVitraxServer((ViTraxServerInfo)args.ent);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnVitraxServerUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnVitraxServerUpdated");
				if (this.dctVitrax.ContainsKey(args.id))
				{
					// The server's Info is replaced as a whole object, not merged.
					this.dctVitrax[args.id].Info = (ViTraxServerInfo)args.ent;
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnVitraxServerDeleted(object sender, EntityEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnVitraxServerDeleted");
				if (this.dctVitrax.ContainsKey(args.id))
				{
					// An id that is not loaded is ignored, so a repeated delete does nothing.
					RemoveVitraxServer(args.id);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#endregion
	}
}
