/*
 * Implements IInteractions with WPF message boxes and the Win32 open and save file dialogs, so
 * view models can ask for file paths, get yes/no/cancel answers and report errors without using UI
 * types. Titles, filters and messages are string resources looked up through the App passed in.
 * Both file prompts return the chosen path, or null when the dialog is cancelled.
 */
using Microscopic_Traffic_Simulator.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;

namespace Microscopic_Traffic_Simulator.Views
{
    class GUIInteractions : IInteractions
    {
        App app;

        internal GUIInteractions(App app)
        {
            this.app = app;
        }

        bool? YesNoCancel(string title, string message)
        {
            var result = MessageBox.Show(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
            // Maps Yes to true, No to false and Cancel to null; any other result raises an
            // ApplicationException with a resource-based message.
            if (result == MessageBoxResult.Yes)
                return true;
            else if (result == MessageBoxResult.No)
                return false;
            else if (result == MessageBoxResult.Cancel)
                return null;

            throw new ApplicationException(app.FindStringResource("UnexpectedErrorMessage"));
        }

        string GetPathToOpenFile(string filter)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = filter;

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (openFileDialog.ShowDialog() == true)
                return openFileDialog.FileName;

            return null;
        }

        string GetPathToSaveFile(string filter)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = filter;

            if (saveFileDialog.ShowDialog() == true)
                return saveFileDialog.FileName;

            return null;
        }

        public bool? SaveChangesYesNoCancel()
        {
            return YesNoCancel(app.FindStringResource("MainWindow_Title"),
                            app.FindStringResource("SaveChanges"));
        }

        public string GetPathToOpenTopologyFile()
        {
            return GetPathToOpenFile(app.FindStringResource("GeometricTopologiesFilter"));
        }

        public string GetPathToSaveTopologyFile()
        {
            return GetPathToSaveFile(app.FindStringResource("GeometricTopologiesFilter"));
        }

        public string GetPathToOpenParametersFile()
        {
            return GetPathToOpenFile(app.FindStringResource("ParametersFilter"));
        }

        public string GetPathToSaveParametersFile()
        {
            return GetPathToSaveFile(app.FindStringResource("ParametersFilter"));
        }

        public void ScreamErrorMessage(string errorMessage)
        {
            // Every error uses the main window title and shows only an OK button.
            MessageBox.Show(errorMessage, app.FindStringResource("MainWindow_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
