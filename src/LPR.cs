/*
 * Declares class LPR, whose only member is an empty parameterless constructor.
 */
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    class LPR
    {
        public LPR()
        {
        }
    }
}
