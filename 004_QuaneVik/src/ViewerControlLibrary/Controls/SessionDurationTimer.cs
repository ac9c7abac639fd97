// The app's control library (ViewerControlLibrary): SessionDurationTimer, written from its callers.
// Shows how long the session has lasted, as hh:mm:ss, updated every second by a DispatcherTimer.
// StartTimer(SharingStartedTime, SessionDuration) starts from the duration the server reported when it
// is above zero, else from the time elapsed since SharingStartedTime; StopTimer freezes the count, and
// GetSessionTime returns the count (frozen or running) in the same hh:mm:ss form.
// StartTimer and StopTimer may be called from any thread.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ViewerControlLibrary
{
    public class SessionDurationTimer : TextBlock
    {
        private readonly object Sync = new object();
        private readonly Stopwatch Stopwatch = new Stopwatch();
        private readonly DispatcherTimer TickTimer;
        private TimeSpan DurationAtStart = TimeSpan.Zero;
        private bool IsRunning;

        public SessionDurationTimer()
        {
            VerticalAlignment = VerticalAlignment.Center;
            Text = FormatDuration(TimeSpan.Zero);
            TickTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = TimeSpan.FromSeconds(1) };
            TickTimer.Tick += (sender, e) => ShowSessionTime();
        }

        public void StartTimer(DateTime SharingStartedTime, TimeSpan SessionDuration)
        {
            lock (Sync)
            {
                if (SessionDuration > TimeSpan.Zero)
                {
                    DurationAtStart = SessionDuration;
                }
                else if (SharingStartedTime != default && SharingStartedTime < DateTime.Now)
                {
                    DurationAtStart = DateTime.Now - SharingStartedTime;
                }
                else
                {
                    DurationAtStart = TimeSpan.Zero;
                }
                Stopwatch.Restart();
                IsRunning = true;
            }
            OnUIThread(() =>
            {
                ShowSessionTime();
                TickTimer.Start();
            });
        }

        public void StopTimer()
        {
            lock (Sync)
            {
                Stopwatch.Stop();
                IsRunning = false;
            }
            OnUIThread(() =>
            {
                TickTimer.Stop();
                ShowSessionTime();
            });
        }

        public bool IsTimerRunning()
        {
            lock (Sync)
            {
                return IsRunning;
            }
        }

        public string GetSessionTime()
        {
            return FormatDuration(GetElapsed());
        }

        private TimeSpan GetElapsed()
        {
            lock (Sync)
            {
                return DurationAtStart + Stopwatch.Elapsed;
            }
        }

        private void ShowSessionTime()
        {
            Text = FormatDuration(GetElapsed());
        }

        private void OnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(action);
            }
        }

        // hh:mm:ss, hours going past 24 rather than wrapping into days.
        private static string FormatDuration(TimeSpan duration)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", (int)duration.TotalHours, duration.Minutes, duration.Seconds);
        }
    }
}
