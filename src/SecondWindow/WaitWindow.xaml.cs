using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BelveLia.SecondWindow
{
    public partial class WaitWindow : Window
    {
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Seconds left; the dialog closes on the tick after 0, about 11 s after it opens.
        /// </summary>
        int counter;

        public WaitWindow()
        {
            InitializeComponent();

            m_Timer = new DispatcherTimer();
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
                // Setting DialogResult closes the modal dialog, which lets Window_Closing go on to
                // Dispose.
                this.DialogResult = true;
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                m_Timer.Stop();
                // Escape skips the countdown, so the reader may be disposed before the reset is
                // done.
                this.DialogResult = true;
            }

        }
    }
}
