using System;
using System.Windows;
using System.Windows.Input;

namespace VMS
{
    public partial class MainWindow : Window
    {
        #region Loading panel

        /// <summary>
        /// Every setter raises PropertyChanged with the property name, so bound panel elements
        /// refresh. The string must match the property name exactly.
        /// </summary>
        public bool PanelLoading
        {
            get
            {
                return _panelLoading;
            }
            set
            {
                _panelLoading = value;
                RaisePropertyChanged("PanelLoading");
            }
        }
        public string PanelMainMessage
        {
            get
            {
                return _panelMainMessage;
            }
            set
            {
                _panelMainMessage = value;
                RaisePropertyChanged("PanelMainMessage");
            }
        }
        public string PanelSubMessage
        {
            get
            {
                return _panelSubMessage;
            }
            set
            {
                _panelSubMessage = value;
                RaisePropertyChanged("PanelSubMessage");
            }
        }

        /// <summary>
        /// Each read of a command property builds a new PanelCommand. Bindings never share or cache
        /// one instance.
        /// </summary>
        public ICommand ShowPanelCommand
        {
            get { return new PanelCommand(() => PanelLoading = true); }
        }
        public ICommand HidePanelCommand
        {
            get { return new PanelCommand(() => PanelLoading = false); }
        }
        public ICommand ChangeMainMessageCommand
        {
            // StrMainMessage is read when the command executes, not when the command is created.
            get { return new PanelCommand(() => PanelMainMessage = StrMainMessage); }
        }
        public ICommand ChangeSubMessageCommand
        {
            get { return new PanelCommand(() => PanelSubMessage = StrSubMessage); }
        }

        /// <summary>
        /// Always executable, so CanExecuteChanged never needs to fire and its add and remove do
        /// nothing.
        /// </summary>
        private class PanelCommand : ICommand
        {
            private readonly Action ActionExecute;

            public PanelCommand(Action action)
            {
                ActionExecute = action;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                ActionExecute();
            }
        }

        #endregion
    }
}
