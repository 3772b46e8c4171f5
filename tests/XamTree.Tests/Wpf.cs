using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Xunit;

// Each test starts its own WPF thread; they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XamTreeTests
{
    /// <summary>
    /// Runs test bodies on an STA thread, as WPF needs.
    /// </summary>
    internal static class Wpf
    {
        /// <summary>
        /// Runs the body on a new STA thread and rethrows what it throws.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Shows the element in a window, so that templates apply, and lays it out.
        /// </summary>
        public static Window Show(FrameworkElement content)
        {
            Window window = new Window { Content = content, Width = 300, Height = 400, ShowInTaskbar = false };

            window.Show();
            Layout(window);

            return window;
        }

        /// <summary>
        /// Lets the window's thread pump until the condition holds, for at most 30 seconds; tells whether it holds.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Background,
                (sender, e) => frame.Continue = !condition() && DateTime.Now < end, Dispatcher.CurrentDispatcher);

            Dispatcher.PushFrame(frame);
            timer.Stop();

            return condition();
        }

        /// <summary>
        /// Runs a client of UI Automation off the window's thread while the window pumps; tells whether it ended in time.
        /// </summary>
        public static bool Client(Action client)
        {
            Task task = Task.Run(client);

            PumpUntil(() => task.IsCompleted);

            return task.Wait(0);
        }

        /// <summary>
        /// Runs the dispatcher's pending work (bindings, loading) and lays the element out.
        /// </summary>
        public static void Layout(UIElement element)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            element.UpdateLayout();
        }
    }
}
