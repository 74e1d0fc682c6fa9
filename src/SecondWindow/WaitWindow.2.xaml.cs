using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

namespace BelveLia.SecondWindow
{
    /// <summary>
    /// WaitWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitWindow : Window
    {
        DispatcherTimer ResetTime;
        /// <summary>
        /// Volatile so other threads see the flag without a lock; it is set when Closing fires,
        /// before the window has actually closed.
        /// </summary>
        public volatile bool Disposed;

        public WaitWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResetTime = new System.Windows.Threading.DispatcherTimer();
            ResetTime.Interval = new TimeSpan(0, 0, 1);
            ResetTime.Tick += new EventHandler(ResetTime_Tick);
            ResetTime.Start();
        }

        void ResetTime_Tick(object sender, EventArgs e)
        {
            // 画面のクローズ
            ResetTime.Stop();
            // The timer repeats every second, so it is stopped first to keep it from ticking again
            // on a closing window.
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Disposed = true;    // 画面が破棄された
        }
    }
}
