namespace ObneTro.Lib.Service.AppUpdater
{
    /// <summary>
    /// All necessary classes to define and run app updates for a ApplicationUpdater
    /// </summary>
    public abstract class AbstractUpdate
    {
        //Must be overwritten by the instantiated update class.
        public abstract bool UpdateSteps();
        /// <summary>
        /// Fixed at construction; ApplicationUpdate uses it to reject duplicates and as the new
        /// latest installed number.
        /// </summary>
        public int UpdateNumber { get => updateNumber; }

        //Some helper values.
        private int updateNumber = -1;
        /// <summary>
        /// Subclasses set this before UpdateSteps returns false; it is appended to the error
        /// result.
        /// </summary>
        protected string errorMessage = "Attention no error message was defined!";

        /// <summary>
        /// Default constructor. Must define a update number. This number must be greater than the last update number.
        /// </summary>
        /// <param name="updateNumber"></param>
        public AbstractUpdate(int updateNumber)
        {
            this.updateNumber = updateNumber;
        }

        /// <summary>
        /// Runs the UpdateSteps method if the update was necessary.
        /// </summary>
        /// <param name="latestUpdate">latest update position of the installed update.</param>
        /// <returns>Return an UpdateResult object with a result code and/or error message.</returns>
        public UpdateResult Run(int latestUpdate)
        {
            // Runs only when this number is strictly greater than the installed one. With latest
            // 3, update 3 is not necessary and update 4 runs.
            if (latestUpdate < updateNumber)
            {
                if (!UpdateSteps())
                {
                    return new UpdateResult(UPDATE_STATUS_ERROR, GetType().Name + UPDATE_ERROR + "\n" + errorMessage);
                }
                return new UpdateResult(UPDATE_STATUS_INSTALLED, GetType().Name + UPDATE_SUCCESSFUL);
            }
            return new UpdateResult(UPDATE_STATUS_NOT_NECESSARY, GetType().Name + UPDATE_NOT_NECESSARY);
        }

        //Static values.
        public const string UPDATE_SUCCESSFUL = " runs successful";
        public const string UPDATE_NOT_NECESSARY = " not necessary";
        public const string UPDATE_ERROR = " has errors";

        /// <summary>
        /// ApplicationUpdate switches on these codes: ERROR stops the run, and INSTALLED advances
        /// the latest number.
        /// </summary>
        public const int UPDATE_STATUS_ERROR = 1;
        public const int UPDATE_STATUS_NOT_NECESSARY = 2;
        public const int UPDATE_STATUS_INSTALLED = 3;
    }

    public class UpdateResult
    {
        public int status;
        public string resultMsg;
        public UpdateResult(int status, string resultMsg)
        {
            this.status = status;
            this.resultMsg = resultMsg;
        }
    }
}
