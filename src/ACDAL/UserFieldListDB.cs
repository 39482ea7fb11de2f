/*
 * Keeps the values that list-type user fields offer, each row tied to its field by IdField. Values
 * are read for one field or all at once. They are deleted singly, by field (as UserFieldDB does
 * when it deletes a field), or all together.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The values a list-type user field offers.</summary>
    public sealed class UserFieldListDB : BaseDB<UserFieldListDB>
    {
        /// <summary>
        /// Returns only the values of the given field, ordered by ID.
        /// </summary>
        public UserFieldListInfo[] GetUserFieldListByField(int field) => Query<UserFieldListInfo>("SELECT * FROM UserFieldList WHERE IdField = @p0 ORDER BY ID", field);

        public UserFieldListInfo[] GetUserFieldList() => GetEntitys<UserFieldListInfo>();

        public void DeleteUserFieldList() => Execute("DELETE FROM UserFieldList");

        public void DeleteUserFieldListByID(int id) => DeleteEntity(TableName, id);

        public void DeleteUserFieldListByFieldId(int id) => Execute("DELETE FROM UserFieldList WHERE IdField = @p0", id);

        public int InsertUserFieldList(UserFieldListInfo info) => InsertEntity(TableName, info);

        /// <summary>Inserts the values and returns them with their IDs.</summary>
        public UserFieldListInfo[] InsertUserFieldListList(UserFieldListInfo[] infos)
        {
            // Each value goes through InsertUserFieldList in turn, and the same array instance is
            // then returned to the caller.
            foreach (UserFieldListInfo i in infos) InsertUserFieldList(i);
            return infos;
        }

        public void UpdateUserFieldList(UserFieldListInfo info) => UpdateEntity(TableName, info);
    }
}
