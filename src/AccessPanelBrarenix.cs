using System;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Provides event args for ack 0x80 response.
	/// </summary>
	public class AnswerAck80EventArgs: EventArgs
	{
		/// <summary>
		/// Base for answers that arrive with the protocol message they came in. Derived args hand
		/// it over through base(msg), and after construction nothing can change it.
		/// </summary>
		BaseAcProtocolMessage message;
		
		/// <summary>
		/// Gets the message.
		/// </summary>
		internal BaseAcProtocolMessage Message
		{
			get { return message; }
			private set { message = value; }
		}

		internal AnswerAck80EventArgs(BaseAcProtocolMessage msg)
		{
			Message = msg;
		}
	}

	/// <summary>
	/// Provides information for AnswerFirmVer event.
	/// </summary>
	public sealed class AnswerFirmVerEventArgs : AnswerAck80EventArgs
	{
		/// <summary>
		/// All four values are fixed when the args are built. Their getters are internal, so only
		/// this assembly can read them, even though the class is public.
		/// </summary>
		BasePanelInfo incInfo;
		bool bSaveCounter;
		int iPanelEventNum;
		int iFullUploadNum;

		internal AnswerFirmVerEventArgs(BaseAcProtocolMessage msg, BasePanelInfo info, bool savecounter, int pnlevntnum, int fullupnum)
			:base(msg)
		{
			Info = info;
			SaveCounter = savecounter;
			PanelEventNum = pnlevntnum;
			FullUploadNum = fullupnum;
		}

		internal BasePanelInfo Info
		{
			get { return incInfo; }
			private set { incInfo = value; }
		}

		internal bool SaveCounter
		{
			get { return bSaveCounter; }
			private set { bSaveCounter = value; }
		}

		/// <summary>
		/// Returns event number by the address.
		/// </summary>
		internal int PanelEventNum
		{
			get { return iPanelEventNum; }
			private set { iPanelEventNum = value; }
		}

		internal int FullUploadNum
		{
			get { return iFullUploadNum; }
			private set { iFullUploadNum = value; }
		}
	}

	/// <summary>
	/// Provides information for TimeOutNow event.
	/// </summary>
	public sealed class TimeOutNowEventArgs: System.EventArgs
	{
		/// <summary>
		/// This holds a BaseProtocolMessage rather than a BaseAcProtocolMessage, so it does not
		/// derive from AnswerAck80EventArgs.
		/// </summary>
		private BaseProtocolMessage _message;
		internal TimeOutNowEventArgs(BaseProtocolMessage msg)
		{
			Message = msg;
		}
		internal BaseProtocolMessage Message
		{
			get { return _message; }
			private set { _message = value; }
		}
	}

	/// <summary>
	/// Provides information for TransportState event. It is for tcp clients only.
	/// </summary>
	public sealed class TransportStateEventArgs: EventArgs
	{
		private TransportResponse _state;
		internal TransportStateEventArgs(TransportResponse resp)
		{
			Response = resp;
		}
		internal TransportResponse Response
		{
			get { return _state; }
			private set { _state = value; }
		}
	}

	/// <summary>
	/// Provides information for PanelFailed event.
	/// </summary>
	public sealed class PanelFailedEventArgs: EventArgs
	{
		/// <summary>
		/// The caller's array is stored by reference, not copied, so later changes to it show
		/// through Messages.
		/// </summary>
		private int[] messages;
		private Boolean firstTime;
		internal PanelFailedEventArgs(int[] msgs, bool first)
		{
			Messages = msgs;
			FirstTime = first;
		}
		internal int[] Messages
		{
			get { return messages; }
			private set	{ messages = value; }
		}
		internal bool FirstTime
		{
			get { return firstTime; }
			private set {firstTime = value; }
		}
	}

	
	/// <summary>
	/// Provides information for AnswerUsersStatus event.
	/// </summary>
	public sealed class AnswerUsersStatusEventArgs: AnswerAck80EventArgs
	{
		/// <summary>
		/// The array is kept as passed, with no copy, so handlers and the caller share the same
		/// elements.
		/// </summary>
		UserStatusInfo[] statuses;
		private bool bSaveToDB;
		
		internal AnswerUsersStatusEventArgs(BaseAcProtocolMessage msg, UserStatusInfo[] stat, bool savetodb)
			:base (msg)
		{
			Statuses = stat;
			SaveToDB = savetodb;
		}
		
		/// <summary>
		/// Gets the user statuses.
		/// </summary>
		internal UserStatusInfo[] Statuses
		{
			get { return statuses;}
			// Value is already a UserStatusInfo[], so this cast does not convert or copy anything.
			private set { statuses = (UserStatusInfo[])value;}
		}
		
		internal bool SaveToDB
		{
			get { return bSaveToDB; }
			private set { bSaveToDB = value; }
		}
	}

	/// <summary>
	/// Provides information for AnswerTime event.
	/// </summary>
	public sealed class AnswerTimeEventArgs: AnswerAck80EventArgs
	{
		private DateTime timDate;
		
		internal AnswerTimeEventArgs(BaseAcProtocolMessage msg, DateTime date)
			:base(msg)
		{
			Date = date;
		}

		internal DateTime Date
		{
			get 
			{
				return timDate;
			}
			private set 
			{
				timDate = value;
			}
		}
	}
	
	/// <summary>
	/// Provides information for AnswerFirmware event. Use Acknowledge property to get event args. 
	/// </summary>
	public sealed class AnswerFirmwareEventArgs: AnswerAck80EventArgs
	{
		eFirmwareAck ackFirmwareAck;

		internal AnswerFirmwareEventArgs(BaseAcProtocolMessage msg, eFirmwareAck ack)
			:base(msg)
		{
			this.Acknowledge = ack;
		}

		/// <summary>
		/// Gets the type of acknoledge for AnswerFirmware.
		/// </summary>
		internal eFirmwareAck Acknowledge
		{
			get { return ackFirmwareAck; }
			private set { ackFirmwareAck = value; }
		}
	}

	/// <summary>
	/// Provides information for AnswerEvents event.
	/// </summary>
	public sealed class AnswerEventsEventArgs: EventArgs
	{
		/// <summary>
		/// There is no protocol message here. The two arrays are kept by reference as passed to the
		/// constructor.
		/// </summary>
		byte[][] events;
		byte[] status;
		int iPanelEventNum;

		internal AnswerEventsEventArgs(byte[] status, byte[][] evs, int pnlevntnum)
		{
			Status = status;
			Events = evs;
			PanelEventNum = pnlevntnum;
		}
		internal byte[][] Events
		{
			get { return events; }
			private set { events = value; }
		}
		internal byte[] Status
		{
			get { return status; }
			private set { status = value; }
		}
		internal int PanelEventNum
		{
			get { return iPanelEventNum; }
			private set { iPanelEventNum = value; }
		}
	}

	/// <summary>
	/// Provides information for EventNumChanged event.
	/// </summary>
	public sealed class EventNumChangedEventArgs: EventArgs
	{
		/// <summary>
		/// Both counters travel in one event so a handler gets them as a matching pair.
		/// </summary>
		int iEventNum;
		int iFullUpload;

		internal EventNumChangedEventArgs(int evntnum, int fullupload)
		{
			EventNum = evntnum;
			FullUpload = fullupload;
		}

		internal int EventNum
		{
			get { return iEventNum; }
			private set { iEventNum = value; }
		}
		
		internal int FullUpload
		{
			get { return iFullUpload; }
			private set { iFullUpload = value; }
		}
	}

	/// <summary>
	/// Provides information for PanelPassword event.
	/// </summary>
	public sealed class PanelPasswordEventArgs: AnswerAck80EventArgs
	{
		string strPassword;
		
		internal PanelPasswordEventArgs(BaseAcProtocolMessage msg, string pass)
			:base(msg)
		{
			Password = pass;
		}

		internal string Password
		{
			get { return strPassword; }
			private set { strPassword = value; }
		}
	}

	/// <summary>
	/// Provides event args for the ManualOperationState event.
	/// </summary>
	public sealed class ManualOperationStateEventArgs: EventArgs
	{
		bool bReceived;
		/// <summary>
		/// Both values are given together at construction. Message is the request that was sent,
		/// not the answer.
		/// </summary>
		BaseAcProtocolMessage incMessage;

		/// <summary>
		/// Gets if answer was received.
		/// </summary>
		internal bool Received
		{
			get { return bReceived; }
			private set { bReceived = value; }
		}

		/// <summary>
		/// Gets the protocol message that had been sent.
		/// </summary>
		internal BaseAcProtocolMessage Message
		{
			get { return incMessage; }
			private set { incMessage = value; }
		}
		
		internal ManualOperationStateEventArgs(bool received, BaseAcProtocolMessage msg)
		{
			Received = received;
			Message = msg;
		}
	}

	/// <summary>
	/// Provides information for PanelDetected event.
	/// </summary>
	public sealed class PanelDetectedEventArgs : System.EventArgs
	{
		BasePanelInfo incPanelInfo;
		internal PanelDetectedEventArgs(BasePanelInfo info)
		{
			PanelInfo = info;
		}
		internal BasePanelInfo PanelInfo
		{
			get { return incPanelInfo; }
			private set { incPanelInfo = value; }
		}
	}
}
