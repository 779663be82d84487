using Step.Database;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Step.Database.Controllers
{
    public class QueueController : IDisposable
    {
        /// <summary>
        /// Shared by every QueueController instance, keyed by process id. Each list keeps the queue
        /// order that UpdateQueue writes and ReadAndPopulateQueue restores.
        /// </summary>
        public static Dictionary<int, List<DTOQueueModel>> PartProgramQueue = new Dictionary<int, List<DTOQueueModel>>();
        public static Dictionary<int, int> QueueRunningIndexes = new Dictionary<int, int>();
        private DatabaseContext dbCtx;
        public QueueController() { dbCtx = new DatabaseContext(); }
        public void Dispose() { dbCtx.Dispose(); }

        /// <summary>
        /// Rewrites the whole table from PartProgramQueue, covering every process. The removals and
        /// inserts go through one SaveChanges, so if the save fails the old rows stay.
        /// </summary>
        public void UpdateQueue()
        {
            // First, clear the queue table.
            dbCtx.Queue.RemoveRange(dbCtx.Queue);

            // For each key, map the List<DTOQueueModel> to List<QueueItemsModel>,
            // and add all the values to the queue table.
            var currListModel = new List<QueueItemsModel>();
            foreach (var item in PartProgramQueue)
            {
                currListModel =  item.Value.Select(x => new QueueItemsModel()
                {
                    Id = x.Id,
                    AbsolutePath = x.AbsolutePath,
                    PartProgramName = x.PartProgramName,
                    Process = item.Key,
                    Reps = x.Reps,
                    RemainingReps = x.RemainingReps,
                    Status = (int)x.Status
                }).ToList();
                dbCtx.Queue.AddRange(currListModel);
            }
            dbCtx.SaveChanges();
        }

        public void UpdateReps(int processId, int id, int reps)
        {
            var changeItem = dbCtx.Queue.FirstOrDefault(x => x.Id == id && x.Process == processId);
            // No such item found, quit.
            if (changeItem == null) return;
            changeItem.Reps = reps;
            // Changing the repetitions restarts the count, so RemainingReps equals the new Reps.
            changeItem.RemainingReps = reps;
            dbCtx.SaveChanges();
        }

        /// <summary>
        /// Only the row is deleted; the in-memory queue and the Ids of the remaining rows are left
        /// unchanged.
        /// </summary>
        public void DeleteItem(int processId, int id)
        {
            var changeItem = dbCtx.Queue.FirstOrDefault(x => x.Id == id && x.Process == processId);
            // No such item found, quit.
            if (changeItem == null) return;
            dbCtx.Queue.Remove(changeItem);
            dbCtx.SaveChanges();
        }

        public void ReadAndPopulateQueue()
        {
            var tableItems = dbCtx.Queue.ToList();
            // holds each process whose first non-setup item has been encountered.
            var setupDone = new HashSet<int>();
            foreach (var item in tableItems)
            {
                // Create a new slot in the dictionary if the key(i.e process) isn't present.
                if (!PartProgramQueue.ContainsKey(item.Process)) PartProgramQueue.Add(item.Process, new List<DTOQueueModel>());
                // Add the item to the queue from the DB to the in memory queue.
                PartProgramQueue[item.Process].Add(new DTOQueueModel()
                {
                    Id = item.Id,
                    AbsolutePath = item.AbsolutePath,
                    PartProgramName = item.PartProgramName,
                    Reps = item.Reps,
                    RemainingReps = item.RemainingReps,
                    Status = (Model.Constants.QUEUE_ITEM_STATUS)item.Status
                });
                // Set the index of the queue to the current item if the item isn't the setup program and its process isn't in setupDone.
                if (item.Status != (int)Model.Constants.QUEUE_ITEM_STATUS.SETUP && !setupDone.Contains(item.Process))
                {
                    // Id is 1-based and the running index is 0-based, so Id 3 restores as index 2.
                    // This relies on Ids matching list positions, which UpdateQueueIdsAndSave
                    // keeps by renumbering before saving.
                    QueueRunningIndexes[item.Process] = item.Id - 1;
                    setupDone.Add(item.Process);
                }
                // Runs after the setup check, so a running item overrides the first non-setup
                // position of its process.
                if (item.Status == (int)Model.Constants.QUEUE_ITEM_STATUS.RUNNING) QueueRunningIndexes[item.Process] = item.Id - 1;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if processId has no queue.
        /// </summary>
        public void UpdateQueueIdsAndSave(int processId)
        {
            // Updates the "Ids" of the items in the queue. 
            // So all items in the queue have id's starting from 1.
            for (int index = 0; index < PartProgramQueue[processId].Count; index++) PartProgramQueue[processId][index].Id = index + 1;
            // Save the queue model.
            UpdateQueue();
        }
    }
}
