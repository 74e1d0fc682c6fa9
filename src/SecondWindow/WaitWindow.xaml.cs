/*
 * Shows a short wait dialog during shutdown, with a countdown label, and sets a flag when it
 * closes. Two timers run at once: a one-second countdown from ten, and a one-second timer started
 * on load that closes the window, so the dialog normally ends after about a second. Escape ends it
 * at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;

namespace BelveLia.SecondWindow
{
    /// <summary>
    /// WaitWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitWindow : Window
    {
        private DispatcherTimer m_Timer;
        int counter;
        DispatcherTimer ResetTime;
        public volatile bool Disposed;

        public WaitWindow()
        {
            InitializeComponent();

            m_Timer = new DispatcherTimer();
            // Ticks once per second. It shows 10 down to 1 and sets DialogResult on the next tick,
            // which closes a window opened with ShowDialog.
            m_Timer.Interval = TimeSpan.FromMilliseconds(1000);
            m_Timer.Tick += new EventHandler(timer_Tick);
            counter = 10;
            m_Timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
           if (counter > 0)
            {
                this.labelTitle.Content = String.Format("Exiting in {0}s",counter);
                counter--;
            }
            else
            {
                m_Timer.Stop();
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Escape stops the countdown and ends the dialog straight away.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                m_Timer.Stop();
                this.DialogResult = true;
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Its first tick stops it and closes the window, about one second after loading.
            ResetTime = new System.Windows.Threading.DispatcherTimer();
            ResetTime.Interval = new TimeSpan(0, 0, 1);
            ResetTime.Tick += new EventHandler(ResetTime_Tick);
            ResetTime.Start();
        }

        void ResetTime_Tick(object sender, EventArgs e)
        {
            // 画面のクローズ
            ResetTime.Stop();
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Volatile, so a read from another thread sees the closed state.
            Disposed = true;    // 画面が破棄された
        }
    }
}
