/*
 * Keeps a message batch's per-status counters in step with its items by recounting them from the
 * database.
 */
using Pegasus.Scheduler.EF;
using System.Linq;

namespace Pegasus.Scheduler.Messaging
{
    internal static class MessagesManager
    {
        /// <summary>
        /// Recount a batch's items by status: T transform, R ready, P passed, F failed, C cancelled.
        /// </summary>
        internal static void RecalcMessageBatch(int batchId)
        {
            using (Context context = ContextWrapper.NewContext())
            {
                // The batch is loaded into this context, so SaveChanges writes the new counts.
                MessageBatch batch = context.MessageBatches.Find(batchId);
                // Statuses are loaded once and counted in memory; a status outside the five
                // letters is counted nowhere.
                var statuses = context.MessageItems.Where(x => x.MessageBatch.MessageBatchId == batchId).Select(x => x.Status).ToList();
                batch.TransformCount = statuses.Count(x => x == "T");
                batch.ReadyCount = statuses.Count(x => x == "R");
                batch.PassedCount = statuses.Count(x => x == "P");
                batch.FailedCount = statuses.Count(x => x == "F");
                batch.CancelledCount = statuses.Count(x => x == "C");
                context.SaveChanges();
            }
        }
    }
}
