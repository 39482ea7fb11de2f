using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    [Serializable]
    public class HikVisionCameraInfo : BaseEntityInfo
    {
    }

}
