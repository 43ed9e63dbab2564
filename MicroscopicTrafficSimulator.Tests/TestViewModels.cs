/*
 * Stands in for the user and the stored settings that the view models depend on. TestInteractions
 * answers each question with what the test put in its fields, counts the save-changes questions
 * and collects error messages. TestSettings keeps settings in memory and counts calls to Save.
 */
using System.Collections.Generic;
using Microscopic_Traffic_Simulator.ViewModels;

namespace MicroscopicTrafficSimulator.Tests
{
    /// <summary>
    /// Answers the questions that the view models ask the user as the test sets them.
    /// </summary>
    class TestInteractions : IInteractions
    {
        /// <summary>
        /// null answers Cancel, true answers Yes and false answers No.
        /// </summary>
        internal bool? SaveChangesAnswer;
        internal int SaveChangesQuestions;
        internal string PathToOpenTopologyFile;
        internal string PathToSaveTopologyFile;
        internal string PathToOpenParametersFile;
        internal string PathToSaveParametersFile;
        /// <summary>
        /// Each error the view models report, in order.
        /// </summary>
        internal List<string> ErrorMessages = new List<string>();

        public bool? SaveChangesYesNoCancel()
        {
            SaveChangesQuestions++;
            return SaveChangesAnswer;
        }

        public string GetPathToOpenTopologyFile() { return PathToOpenTopologyFile; }
        public string GetPathToSaveTopologyFile() { return PathToSaveTopologyFile; }
        public string GetPathToOpenParametersFile() { return PathToOpenParametersFile; }
        public string GetPathToSaveParametersFile() { return PathToSaveParametersFile; }
        public void ScreamErrorMessage(string errorMessage) { ErrorMessages.Add(errorMessage); }
    }

    /// <summary>
    /// Settings in memory, starting from the program's defaults.
    /// </summary>
    class TestSettings : ISettings
    {
        public string LastGeometricTopologyPath { get; set; } = string.Empty;
        public int PreviousSeed { get; set; }
        /// <summary>
        /// Starts true because there is no previous seed until a run records one.
        /// </summary>
        public bool PreviousSeedNull { get; set; } = true;
        public bool IsSeedSettingAutomatic { get; set; } = true;
        public bool IsPreviousSeedUsed { get; set; }
        public string PathToParameters { get; set; } = string.Empty;
        internal int Saves;
        public void Save() { Saves++; }
    }
}
