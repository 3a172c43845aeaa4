using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Log;

namespace ObneTro.Lib.Service.AppUpdater
{
    /// <summary>
    /// Runs the added updates in the order they were added, not sorted by number, so add them in
    /// ascending order.
    /// </summary>
    public class ApplicationUpdate
    {
        private bool error = false;
        private List<AbstractUpdate> updates = new List<AbstractUpdate>();
        private List<UpdateResult> updateResults = new List<UpdateResult>();
        private int latestInstalledUpdate = -1;

        /// <summary>
        /// Create an ApplicationUpdater instance.
        /// </summary>
        /// <param name="latestInstalledUpdate">The number of the last installed update.</param>
        public ApplicationUpdate(int latestInstalledUpdate)
        {
            this.latestInstalledUpdate = latestInstalledUpdate;
        }

        /// <summary>
        /// Run the update steps.
        /// </summary>
        /// <returns>Return error if there was an mistake.</returns>
        public void RunUpdates(Action<bool, List<UpdateResult>> updateDone)
        {
            //Run all updates.
            foreach (AbstractUpdate update in updates)
            {
                // Every result is recorded, including the ones that were not necessary.
                UpdateResult result = update.Run(latestInstalledUpdate);
                updateResults.Add(result);

                //Check if the update was successful
                bool criticalError = false;
                switch (result.status)
                {
                    case AbstractUpdate.UPDATE_STATUS_ERROR:
                        // The first failing update stops the run; later updates are neither run
                        // nor recorded.
                        criticalError = true;
                        break;
                    case AbstractUpdate.UPDATE_STATUS_INSTALLED:
                        // Later updates compare against the advanced number. Starting at 2 with
                        // updates 3 and 4, latest becomes 3 after the first, then 4.
                        latestInstalledUpdate = update.UpdateNumber;
                        break;
                }

                //If there was a necessary update, but we had an error...
                if (criticalError)
                {
                    //...set to error...
                    error = true;
                    //...and stop the update/installation process.
                    break;
                }
            }

            // The callback runs on the calling thread before RunUpdates returns, even when no
            // updates were added.
            updateDone(error, updateResults);
        }

        /// <summary>
        /// Add a application update.
        /// </summary>
        /// <param name="update"></param>
        public void AddUpdate(AbstractUpdate update)
        {
            //Check if there is already an update with this number
            if (updates.Find((x) => x.UpdateNumber == update.UpdateNumber) != null)
            {
                // The first update with a number is kept; a duplicate is logged and ignored.
                Logging.LogError("ApplicationUpdate: An Update with the number " + update.UpdateNumber + " already exists.");
                return;
            }

            updates.Add(update);
        }

        /// <summary>
        /// Read after RunUpdates to store the new installed number.
        /// </summary>
        public int LatestInstalledUpdate { get => latestInstalledUpdate; }
    }
}
