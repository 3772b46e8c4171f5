using System;
using System.Runtime.ExceptionServices;
using System.Threading;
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
        /// Runs the dispatcher's pending work (bindings, loading) and lays the element out.
        /// </summary>
        public static void Layout(UIElement element)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            element.UpdateLayout();
        }
    }
}
