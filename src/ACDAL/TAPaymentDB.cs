using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Payment rules of the work schedules, one per pay level.</summary>
    public sealed class TAPaymentDB : BaseDB<TAPaymentDB>
    {
        public TAPaymentInfo[] GetPayments()
        {
            return GetEntitys<TAPaymentInfo>();
        }

        public TAPaymentInfo GetPaymentById(int id)
        {
            return GetEntityById<TAPaymentInfo>(id);
        }

        public TAPaymentInfo GetPaymentBySchedule(int idSchedule, eTAHourLevel level)
        {
            return QueryFirst<TAPaymentInfo>("SELECT * FROM TAPayment WHERE IdSchedule = @p0 AND eLevel = @p1", idSchedule, level);
        }

        /// <summary>The rules of the schedule in the order they apply to a day's worked minutes.</summary>
        public TAPaymentInfo[] GetPaymentsBySchedule(int idSchedule)
        {
            return Query<TAPaymentInfo>("SELECT * FROM TAPayment WHERE IdSchedule = @p0 ORDER BY iFromMinutes, eLevel", idSchedule);
        }

        /// <summary>Adds the rule; a schedule has one rule per level.</summary>
        public int InsertPayment(TAPaymentInfo info)
        {
            if (ScalarInt("SELECT COUNT(*) FROM TAPayment WHERE IdSchedule = @p0 AND eLevel = @p1", info.IdSchedule, info.eLevel) > 0)
            {
                throw new System.ArgumentException("The schedule has a payment rule for " + info.eLevel + " already");
            }
            return InsertEntity(TableName, info);
        }

        public void UpdatePayment(TAPaymentInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeletePayment(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
