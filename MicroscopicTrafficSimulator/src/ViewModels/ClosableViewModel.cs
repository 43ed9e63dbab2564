/*
 * Gives view models a bindable close command: running it raises RequestClose so that whatever
 * subscribed to it can close the view.
 */
using System;
using System.Windows.Input;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    abstract class ClosableViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on the first read of CloseCommand and reused after that, so bindings always get
        /// the same command instance.
        /// </summary>
        private RelayCommand _closeCommand;

        public event EventHandler RequestClose;

        /// <summary>
        /// Command to close current view(window). This method raises <see cref="RequestClose"/> event.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(param => OnRequestClose());

                return _closeCommand;
            }
        }
        private void OnRequestClose()
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null reference.
            EventHandler handler = this.RequestClose;
            if (handler != null)
            {
                handler.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
