/*
 * Base for the view's ICommand objects: every command is executable, and subclasses report each
 * use through the TrackFeature event before doing their work.
 */
using CSharpUtils.CrashHandlerUtil;
using System;
using System.Windows.Input;

namespace QuaneVik.ViewModels.Commands
{
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public abstract void Execute(object parameter);
        public event Action<string> TrackFeature;

        public virtual bool CanExecute(object parameter)
        {
            try
            {
                // Returns true for any parameter, so WPF leaves bound controls enabled unless a
                // subclass overrides this.
                return true;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
                return true;
            }
        }

        protected void OnCanExecutedChanged()
        {
            try
            {
                CanExecuteChanged?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public void TrackFeatureEvent(string Feature = "")
        {
            try
            {
                // A null or empty name falls back to the runtime class name, e.g.
                // ChooseMonitorCommand when that command calls this without arguments.
                TrackFeature?.Invoke(string.IsNullOrEmpty(Feature) ? GetType().Name : Feature);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
}
