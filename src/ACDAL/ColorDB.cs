using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The one row (ID 1) of the colours clients show events in.</summary>
    public sealed class ColorDB : BaseDB<ColorDB>
    {
        public ColorInfo GetColor() => GetEntityById<ColorInfo>(1);

        public void UpdateColor(ColorInfo info)
        {
            info.ID = 1;
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
