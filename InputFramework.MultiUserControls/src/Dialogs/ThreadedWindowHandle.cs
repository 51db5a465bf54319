using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// A window that lives on its own STA thread with its own dispatcher, so that it stays responsive
    /// (e.g. a splash screen animating) while the application's UI thread is busy.
    /// </summary>
    /// <typeparam name="T">The type of the window.</typeparam>
    public class ThreadedWindowHandle<T> : IDisposable
        where T : Window
    {
        private Dispatcher windowDispatcher;

        /// <summary>
        /// The window created by <see cref="Create"/>; null before that and once the window has closed.
        /// Use it only on the window's thread (<see cref="ExecuteOnCurrentWindowThread"/>).
        /// </summary>
        public T CurrentWindow { get; private set; }

        /// <summary>
        /// Starts the window thread, creates the window there with <paramref name="createWindow"/> and,
        /// if <paramref name="showWindow"/> is set, shows it. Returns once the window exists.
        /// When the window closes, the thread's dispatcher shuts down and the thread ends.
        /// </summary>
        public void Create(Func<T> createWindow, bool showWindow)
        {
            using (ManualResetEventSlim created = new ManualResetEventSlim(false))
            {
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        this.windowDispatcher = Dispatcher.CurrentDispatcher;
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this.windowDispatcher));

                        T window = createWindow();
                        window.Closed += (s, e) =>
                        {
                            this.CurrentWindow = null;
                            this.windowDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                        };
                        this.CurrentWindow = window;

                        if (showWindow)
                        {
                            window.Show();
                        }
                    }
                    finally
                    {
                        created.Set();
                    }

                    Dispatcher.Run();
                });

                thread.Name = typeof(T).Name + " thread";
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();

                created.Wait();
            }
        }

        /// <summary>
        /// Queues <paramref name="action"/> on the window's thread; does nothing once that thread has shut down.
        /// </summary>
        public void ExecuteOnCurrentWindowThread(Action action)
        {
            Dispatcher dispatcher = this.windowDispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return;
            }

            dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Brings the window to the front.
        /// </summary>
        public void Activate()
        {
            this.ExecuteOnCurrentWindowThread(() =>
            {
                if (this.CurrentWindow != null)
                {
                    this.CurrentWindow.Activate();
                }
            });
        }

        /// <summary>
        /// Closes the window at once and shuts its thread's dispatcher down.
        /// </summary>
        public void Dispose()
        {
            Dispatcher dispatcher = this.windowDispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return;
            }

            dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.CurrentWindow != null)
                {
                    this.CurrentWindow.Close();
                }

                dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            }));
        }
    }
}
