/*
 * Splits an input configuration update into two messages: the first 16 inputs with index 0 and the
 * remaining inputs with index 1. The second message is queued even when no inputs are left for it.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class FullUpdateInputsConfigurationsMessage : LinkedMessage
	{
		#region Constructor(s)
		public FullUpdateInputsConfigurationsMessage(int id, int netid, int pnlid, InOutInfo[] infos, Ac825PanelInfo pnl) : base(id, netid, pnlid)
		{
			Priority = 130;  

			AddMessage(new UpdateInputsConfigurationsMessage(id, netid, pnlid, infos.Take(16).ToArray(), pnl, 0));

			AddMessage(new UpdateInputsConfigurationsMessage(id, netid, pnlid, infos.Skip(16).ToArray(), pnl, 1));
		}
		#endregion
	}
}
