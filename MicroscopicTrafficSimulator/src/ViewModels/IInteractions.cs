namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// Questions and messages for the user. A null path means that no file was chosen.
    /// </summary>
    interface IInteractions
    {
        /// <summary>
        /// True to save, false to discard and null to cancel.
        /// </summary>
        bool? SaveChangesYesNoCancel();
        string GetPathToOpenTopologyFile();
        string GetPathToSaveTopologyFile();
        string GetPathToOpenParametersFile();
        string GetPathToSaveParametersFile();
        void ScreamErrorMessage(string errorMessage);
    }
}
