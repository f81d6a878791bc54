/*
 * Stand-in of the phone itself, not part of the Windows Phone SDK: the folders the host gives to
 * the store and the picture library, the UI thread's dispatcher queue and timers, the unhandled
 * exception path, leaving and coming back, and the channel through which the phone prints what
 * happens and reads the user's answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    internal static class Device
    {
        internal static string StoreFolder, PicturesFolder;
        internal static Func<string> NextLine = () => null;
        internal static Action<string> Print = Console.WriteLine;
        internal static PhoneApplicationFrame Frame;
        internal static bool Closed;
        internal static readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal static readonly List<Popup> OpenPopups = new List<Popup>();
        static readonly Queue<Action> queue = new Queue<Action>();
        static TimeSpan clock;

        internal static void Reset(string store, string pictures, Func<string> nextLine, Action<string> print)
        {
            StoreFolder = store; PicturesFolder = pictures; NextLine = nextLine; Print = print;
            Frame = null; Closed = false; clock = TimeSpan.Zero;
            Timers.Clear(); OpenPopups.Clear(); queue.Clear();
            Application.Current = null;
            PhoneApplicationService.Current = null;
            IsolatedStorageSettings.Reset();
        }

        // Carried out after the current handler returns, as the phone's Dispatcher.BeginInvoke.
        internal static void Post(Action action) => queue.Enqueue(action);

        internal static void Invoke(Action action)
        {
            if (Closed) return;
            try { action(); }
            catch (Exception ex)
            {
                var args = new ApplicationUnhandledExceptionEventArgs(ex);
                try { Application.Current?.RaiseUnhandledException(args); } catch (Exception) { }
                if (!args.Handled) Close("unhandled " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        internal static void Close(string why)
        {
            Closed = true;
            queue.Clear();
            Timers.Clear();
            Print("[app closed] " + why);
        }

        // Runs the queue, then the timers while the phone is idle, until every timer has stopped.
        internal static void RunUntilIdle()
        {
            for (int ticks = 0; !Closed; ticks++)
            {
                while (queue.Count > 0 && !Closed) Invoke(queue.Dequeue());
                var timer = Timers.OrderBy(t => t.Due).FirstOrDefault();
                if (timer == null || ticks == 10000) break;
                clock = timer.Due;
                timer.Due = clock + (timer.Interval > TimeSpan.Zero ? timer.Interval : TimeSpan.FromMilliseconds(1));
                Invoke(timer.RaiseTick);
            }
        }

        internal static void Start(DispatcherTimer timer)
        {
            timer.Due = clock + timer.Interval;
            if (!Timers.Contains(timer)) Timers.Add(timer);
        }

        internal static string Ask(string prompt)
        {
            Print(prompt);
            string answer = NextLine();
            Print("> " + answer);
            return answer;
        }

        // Leaving the app and coming back, as the Start key or a task's Show does.
        internal static void LeaveAndReturn(Action chooserCompleted)
        {
            var service = PhoneApplicationService.Current;
            Print("[app deactivated]");
            service?.RaiseDeactivated();
            Print("[app activated]");
            service?.RaiseActivated();
            chooserCompleted?.Invoke();
            Frame?.ReturnToCurrentPage();
        }
    }
}
