/*
 * Drives the main window of a tool that reads and writes an 8-character DALDATRA text, and
 * optionally two calibration floats, on TELID tags through an RFID reader. Each operation queues a
 * batch of named commands with the reader interface. Results come back one at a time through
 * CommandResultChanged, which is moved onto the UI thread and switched on the operation name to
 * fill buffers, update labels or queue the next batch. Read and Write both start with the same
 * search batch (ROC plus block 2). The block-2 result decides whether the tag is passive, and
 * whichever button's Tag holds "Cancel" decides whether the read or the write batch follows. A
 * write on a passive tag goes on to a calibration read, and a finished write ends by saving a CSV
 * or XML report entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Threading;

using microsensys.DevTools;
using microsensys.DevTools.Communication;
using microsensys.DevTools.Communication.InterfaceControl;
using microsensys.DevTools.Communication.Protocols.iIDv4;
using microsensys.DevTools.Serializer;
using CommandInfo = microsensys.DevTools.Communication.InterfaceControl.CommandInfo;

using BelveLia.Calibration;
using BelveLia.Constants;
using BelveLia.Logging;
using BelveLia.Settings;
using BelveLia.SecondWindow;

namespace BelveLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Name of the last operation that returned result 0. The cancel branch (254) uses it to
        /// choose a label: empty or SELECT_DOC_MODE means the cancel came during the search, so
        /// label_found shows it; otherwise label_Write does. It is cleared after READ Complete and
        /// in FinalizedAndSaveProcess.
        /// </summary>
        private string LastOperationOK = "";
        /// <summary>
        /// Created in Window_Loaded rather than in the constructor, so it is null until the window
        /// has loaded; Window_Closing checks for that.
        /// </summary>
        private InterfaceControl m_RFIDReader;
        private ReaderConnectionSettings m_connectionSettings;
        private DateTime m_Date = DateTime.Now; 

        private int m_ReaderID;        
        /// <summary>
        /// Set by ReaderInformationChanged. Window_Closing sends the soft reset and waits only
        /// while this is true.
        /// </summary>
        private bool m_readerconnected = false;
        /// <summary>
        /// Set only by the READ_BLOCK_2 handler, after both buttons reset it to false. Together
        /// with AddCalib it decides whether blocks 3 and 4 are read or written. On its own it
        /// decides whether a write ends with the calibration read.
        /// </summary>
        private bool IsTELIDpassive = false;
        
        /// <summary>
        /// Receives block 5 and then block 6 by appending. The amplitude and offset lists below are
        /// replaced whole by their block results instead.
        /// </summary>
        private List<byte> m_DataDALDATRA;
        private List<byte> m_DataAmp;
        private List<byte> m_DataOffset;

        /// <summary>
        /// In-memory XML report list. SaveReport replaces it with the file's contents when the file
        /// exists, and otherwise keeps or creates it, so entries build up across saves in one
        /// session.
        /// </summary>
        private FileReport ReportList;
        /// <summary>
        /// The eight bytes of the padded DALDATRA text for the current write. SaveReport also turns
        /// them back into text for the report entry.
        /// </summary>
        private byte[] MNRtoWrite;

        /// <summary>
        /// Tag number assembled from the three bytes returned by READ_ROC.
        /// </summary>
        private int m_TELID_NR;
        /// <summary>
        /// Mirrors the calibration checkbox. The READ_BLOCK_2 handler forces it to false for tags
        /// that do not support calibration.
        /// </summary>
        private bool AddCalib;
        /// <summary>
        /// Set to null when a read starts and filled by READ_CALIB. SaveReport passes whatever it
        /// holds into the report entry, so it can be null there.
        /// </summary>
        private TELIDCalibValues m_TELID_Calib;

        #region Constructor
        public MainWindow()
        {
            // Tracing is set up before InitializeComponent so the steps after it can already log.
            Tracer.Initialize(InfoApp.InfoShortName);
            Tracer.WriteLine("Version: " + InfoApp.Version);

            InitializeComponent();

            //Settings Report Format
            InfoApp.ReportFormat = PrivateSettings.Loadsettings();

            //Default settings
            StatusLabel_State.Tag = 0;

            // The buffers must exist before any result arrives, because the block handlers append
            // to or replace them.
            m_DataDALDATRA = new List<byte>();
            m_DataAmp = new List<byte>();
            m_DataOffset = new List<byte>();
            // These Tag strings are the operation state: "Start" means idle and "Cancel" means
            // that button's operation is running. The key handler, the result handler and the
            // click handlers all compare against them.
            button_Read.Tag = button_Write.Tag = "Start";
            label_found.Content = " Press Read to start ";
            label_found.Background = Brushes.WhiteSmoke;

            // Runs after the report settings are loaded, so the folder checked is the one from
            // InfoApp.ReportPath at that point.
            CheckReportFolder();
        }
        #endregion

        #region Window Event
        /// <summary>
        /// Loads or creates the connection settings, opens the port (or exits the process),
        /// attaches the result handlers and starts the communication thread. The reader-connected
        /// event later sends StopScript.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("MainWindow loaded");

            if (ReaderConnectionSettings.ExistReaderConnectionSettings())
            {
                //load the reader connection settings
                m_connectionSettings = ReaderConnectionSettings.Load();
            }
            else
            {
                //if the ConnectionSettings xml doesn't exist create default connectionsettings
                m_connectionSettings = new ReaderConnectionSettings();
                // Fallback values used only when no saved connection settings exist; they are not
                // written back here.
                m_connectionSettings.InterfaceType = 1356;
                m_connectionSettings.PortType = 4;
                m_connectionSettings.ProtocolType = 3;
            }

            Tracer.WriteLine("ReaderConnection Settings loaded");
            Tracer.WriteLine(string.Format("Values -- Frequency: {0}, ProtocolType: {1}, AutoOff: {2:X}, TagSystem: {3:X}",
                m_connectionSettings.InterfaceType, m_connectionSettings.ProtocolType, m_connectionSettings.AutoOff, m_connectionSettings.TagSystem));

            //Initialize InterfaceControl with current connectionsettings
            m_RFIDReader = new InterfaceControl(m_connectionSettings);
            Tracer.WriteLine("InterfaceControl initialized");

            # region Control Port
            //try to connect the reader over the serial port
            if (!m_RFIDReader.OpenPort())
            {
                //If a valid reader could not be found, close handle and do exit
                Tracer.WriteLine("OpenPort failed. Exit application");
                // Without an open port nothing else can run. Environment.Exit ends the process at
                // once, so no handler is attached and the return below is never reached.
                MessageBox.Show("The Port could not be opened. Please check your settings and try again. The Application will exit now.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(0);
                return;
            }
            #endregion

            //Register Event Handling
            m_RFIDReader.ReaderInformationChanged += new InterfaceControl.ReaderInformationEventHandler(m_RFIDReader_ReaderInformationChanged);
            // Both handlers are attached before StartCommunicationThread, so they are already in
            // place when the thread begins reporting.
            m_RFIDReader.CommandResultChanged += new InterfaceControl.CommandResultEventHandler(m_RFIDReader_CommandResultChanged);
            m_RFIDReader.LogExceptionEnabled = false;

            //if the device, was sucessfully opened start the communication thread
            if (m_RFIDReader.StartCommunicationThread(true))
            {
                Tracer.WriteLine("InterfaceControl Communication Thread started");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {           
            // Any exception is only logged, and closing is not cancelled.
            try
            {
                Tracer.WriteLine("WindowClosing EventHandler");
                // Handlers are detached first, so the result of the reset sent below is not
                // processed by this window.
                if (this.m_RFIDReader != null)
                {
                    //deactivate main window during closing and disposing to prevent any faults by pressing buttons etc.
                    this.IsEnabled = false;
                    //Unregister Event Handling
                    m_RFIDReader.ReaderInformationChanged -= new InterfaceControl.ReaderInformationEventHandler(m_RFIDReader_ReaderInformationChanged);
                    m_RFIDReader.CommandResultChanged -= new InterfaceControl.CommandResultEventHandler(m_RFIDReader_CommandResultChanged);

                    if (this.m_readerconnected)
                    {
                        //SoftReset + Show Dialog
                        StartSendingResetCMD();

                        // ShowDialog blocks here until the WaitWindow closes, which keeps Dispose
                        // from running straight after the reset command is queued.
                        WaitWindow win = new WaitWindow();
                        win.Owner = this;
                        win.ShowDialog();
                    }                   

                    m_RFIDReader.Dispose();
                }
                Tracer.WriteLine("WindowClosing: Reader Reset to back in SPC mode and InterfaceControl disposed");
                Tracer.WriteLine("Closed and Disposed Tracer");
                // The tracer is disposed last, after the final log lines.
                Tracer.Dispose();
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("Window Closing Exception:" + ex.Message);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    // F1 shows the info box, F2 reads and F3 writes. A key is ignored while the
                    // other button's operation is running. If its own operation is running, the
                    // click handler it calls cancels it, because that button's Tag is "Cancel".
                    case Key.F1:
                        button_Info_Click(new object(), new RoutedEventArgs());
                        break;
                    case Key.F3:
                        if (button_Read.Tag.ToString().CompareTo("Cancel") != 0)
                        {
                            button_Write_Click(new object(), new RoutedEventArgs());
                        }
                        break;
                    case Key.F2:
                        if (button_Write.Tag.ToString().CompareTo("Cancel") != 0)
                        {
                            button_Read_Click(new object(), new RoutedEventArgs());
                        }
                        break;
                    // Escape cancels a running read first, then a running write, and closes the
                    // window only when both are idle.
                    case Key.Escape:
                        if (button_Read.Tag.ToString().CompareTo("Cancel") == 0)
                        {
                            button_Read_Click(new object(), new RoutedEventArgs());
                        }
                        else if (button_Write.Tag.ToString().CompareTo("Cancel") == 0)
                        {
                            button_Write_Click(new object(), new RoutedEventArgs());
                        }
                        else
                        {
                            this.Close();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex )
            {
                Tracer.WriteLine(ex.Message + " " + ex.StackTrace);
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The title is shown only while minimized and is cleared in every other window state.
            if (this.WindowState == WindowState.Minimized)
            {
                this.Title = InfoApp.Name;
            }
            else
            {
                this.Title=string.Empty;
            }            
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Toggle handler. With Tag "Cancel" it only asks the reader to cancel, and the 254 result
        /// restores the buttons. Otherwise it prepares the UI and the bytes to write, then starts
        /// the search. The write commands are queued later by the READ_BLOCK_2 handler, once the
        /// tag type is known.
        /// </summary>
        private void button_Write_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (button_Write.Tag.ToString().CompareTo("Cancel") == 0)
                {
                    Tracer.WriteLine("Button Write pressed -> Cancelled Write Operation");
                    m_RFIDReader.CancelOperation();
                }
                else
                {
                    Tracer.WriteLine("Button Write pressed -> Start Write Operation");
                    button_Read.IsEnabled = false;
                    button_Write.Tag = "Cancel";
                    TextButton_Write.Text = "Cancel";
                    Write_Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/button-icon-abbrechen.png", UriKind.Relative));
                    label_found.Content = " Searching TELID®... ";
                    label_found.Background = Brushes.PaleGoldenrod;
                    label_Write.Content = string.Empty;
                    label_Write.Background = Brushes.Transparent;
                    // The tag type is found anew by this write's READ_BLOCK_2, as for a read.
                    IsTELIDpassive = false;
                    MNRtoWrite = new byte[8];

                    // Answering No returns before any command is queued, with the Write button
                    // already switched to Cancel. CancelOperation is called so that the cancel
                    // result path can put the button back.
                    if (String.IsNullOrEmpty(textBox_DALDATRA.Text))
                    {
                        MessageBoxResult result = MessageBox.Show(" The DALDATRA field is empty, Would you like continue?\r\n", "No Data", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.No)
                        {
                            m_RFIDReader.CancelOperation();
                            textBox_DALDATRA.Focus();
                            return;
                        }
                    }
                    // Texts shorter than 8 characters are padded with spaces. For example "AB12"
                    // becomes "AB12    ", so blocks 5 and 6 each get four bytes.
                    // StartSendingWriteCMD sends only bytes 0 to 7.
                    if (textBox_DALDATRA.Text.Length < 8)
                    {
                        do
                        {
                            textBox_DALDATRA.Text += " ";
                        } while (textBox_DALDATRA.Text.Length < 8);
                    }
                    MNRtoWrite = Converter.ASCII.ToByteArray(textBox_DALDATRA.Text);
                    Tracer.WriteLine("Value to write -> " + Converter.HEXString.FromByteArray(MNRtoWrite));

                    progressbar.IsIndeterminate = true;
                    StartSearchingTELID();
                }
            }
            catch (System.FormatException)
            {
                // Only FormatException is caught here, so any other exception leaves this handler.
                Tracer.WriteLine("False convertion Data to write");
            }
        }

        /// <summary>
        /// Toggle handler for reading, built like the write handler. It clears the previous values
        /// and buffers, then starts the search. The read batch itself is queued by the READ_BLOCK_2
        /// handler.
        /// </summary>
        private void button_Read_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (button_Read.Tag.ToString().CompareTo("Cancel") == 0)
                {
                    Tracer.WriteLine("Button Read pressed -> Cancelled Read Operation");
                    m_RFIDReader.CancelOperation();
                }
                else
                {
                    Tracer.WriteLine("Button Read pressed -> Start Read Operation");
                    button_Write.IsEnabled = false;
                    button_Read.Tag = "Cancel";
                    TextButton_Read.Text = "Cancel";
                    Read_Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/button-icon-abbrechen.png", UriKind.Relative));

                    label_found.Content     = " Searching TELID®... ";
                    label_found.Background  = Brushes.PaleGoldenrod;
                    label_Write.Content     = string.Empty;
                    label_Write.Background  = Brushes.Transparent;

                    IsTELIDpassive = false;
                    // Cleared so that a later report cannot carry calibration values from an
                    // earlier tag.
                    m_TELID_Calib = null;

                    textBox_DALDATRA.Clear();
                    // The DALDATRA buffer is appended to by blocks 5 and 6, so it must be empty before
                    // each read or the text would double.
                    m_DataDALDATRA.Clear();

                    // Amplitude and offset are replaced only when blocks 3 and 4 are read.
                    // Clearing them here keeps them empty when those blocks are skipped.
                    textBox_Amp.Clear();
                    m_DataAmp.Clear();
                    textBox_Offset.Clear();
                    m_DataOffset.Clear();                    

                    progressbar.IsIndeterminate = true; 

                    StartSearchingTELID();
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("Failed read button function: " + ex.Message);
            }
        }

        private void button_Info_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show($"{InfoApp.InfoShortName} v.{InfoApp.Version}\r\n{InfoApp.InfoApplication}\r\n\r\n{InfoApp.InfoCopyright}", "About", MessageBoxButton.OK,MessageBoxImage.Asterisk);
        }
        #endregion

        #region TextBox's Functions
        /// <summary>
        /// Shows length, maximum length and space count. For example "AB12    " gives "8/" followed
        /// by MaxLength, then "Char. (4 empty Char)". The label is hidden when the text is empty.
        /// </summary>
        private void textBox_Data_TextChanged(object sender, TextChangedEventArgs e)
        {
            int count = 0;
            try
            {
                if (textBox_DALDATRA.Text == string.Empty)
                {
                    label_Infodata.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                else
                {
                    label_Infodata.Visibility = System.Windows.Visibility.Visible;
                }

                foreach (char c in textBox_DALDATRA.Text)
                {
                    if (c.CompareTo(' ') == 0)
                    {
                        count++;
                    }
                }

                //Update info existing chars 
                label_Infodata.Content = string.Format("{0}/{1} Char. ({2} empty Char) ",textBox_DALDATRA.Text.Length, textBox_DALDATRA.MaxLength, count);

            }
            catch (Exception ex)
            {
                Tracer.WriteLine("Data Textbox exception -> to calculate symbol string " + ex.Message);
            }            
        }
        #endregion

        #region CheckBox Calibration
        private void checkBox_Calib_Click(object sender, RoutedEventArgs e)
        {
            // This decides only whether blocks 3 and 4 are used. They are used only if
            // READ_BLOCK_2 also marks the tag as passive.
            AddCalib = (sender as CheckBox).IsChecked.Value;
            if ((sender as CheckBox).IsChecked == true)
            {
                checkBox_Calib.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                Calib_GroupBox.Visibility = Visibility.Visible;
            }
            else
            {
                checkBox_Calib.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                Calib_GroupBox.Visibility = Visibility.Collapsed;
            }
            Calib_GroupBox.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }
        #endregion

        #region Event Function
        /// <summary>
        /// EventHandler - Reader was connected/disconnected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_RFIDReader_ReaderInformationChanged(object sender, ReaderInformationEventArgs e)
        {
            try
            {
                // Events come from the communication thread. Dispatcher.Invoke re-runs this
                // handler on the UI thread and blocks the caller until it finishes, and the return
                // keeps the body from running a second time.
                if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    this.Dispatcher.Invoke(new InterfaceControl.ReaderInformationEventHandler(m_RFIDReader_ReaderInformationChanged), new object[] { sender, e });
                    return;
                }

                switch (e.readerState)
                {
                    case ReaderState.ERRORPort:
                        {
                            ChangeReaderStatus(Brushes.Tomato, "Port not valid");
                        }
                        break;
                    case ReaderState.Connected:
                        {
                            // StatusLabel_State.Tag holds the last reader ID and starts at 0. A
                            // Connected event for the same ID is ignored, so StopScript is sent
                            // once for each newly seen reader.
                            if ((int)StatusLabel_State.Tag != e.readerIDAsInteger)
                            {
                                m_readerconnected = true;
                                m_ReaderID = e.readerIDAsInteger;                                
                                StatusLabel_State.Tag = e.readerIDAsInteger;
                                ChangeReaderStatus(Brushes.LightGreen, string.Format("Reader {0} connected", m_ReaderID));

                                // Sends StopScript; its success (SELECT_DOC_MODE) gives the DALDATRA
                                // box focus.
                                this.StartSendingStopCMD();
                            }
                        }
                        break;
                    case ReaderState.Disconnected:
                        {
                            // Clearing the flag before Close makes Window_Closing skip the soft
                            // reset and the wait dialog for a reader that is gone.
                            m_readerconnected = false;
                            ChangeReaderStatus(Brushes.Tomato, "No reader connected");
                            m_RFIDReader.CancelOperation();                            
                            MessageBox.Show("\t\t  -  Warning !!  -\r\n\r\nThe RFID Reader was disconnected ( Application will be closed )\r\n\r\nNote: Reader is now in DOC Mode. Please restart the device, to set device in SPC Mode ", "Reader Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            Tracer.WriteLine("Reader Disconnected -> Close App");
                            Close();
                        }
                        break;
                    default:
                        //no Information => do nothing
                        break;
                }
                Tracer.WriteLine(string.Format("Status: {0}, Reader: {1}", e.readerState.ToString(), e.readerIDAsInteger));
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("InformationReaderChanged Exception: " + ex.Message);
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        private void m_RFIDReader_CommandResultChanged(object sender, CommandResultEventArgs e)
        {
            try
            {
                // Same UI-thread hand-off as in the reader-information handler. Result 0 is
                // success and is switched on operation name; 36 and 63 are ignored; 254 restores
                // the UI after a cancel; 255 shows an error; any other value does nothing.
                if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    this.Dispatcher.Invoke(new InterfaceControl.CommandResultEventHandler(m_RFIDReader_CommandResultChanged), new object[] { sender, e });
                    return;
                }

                if (e.Result == 0)
                {

                    // Recorded for every successful result before the switch, including the marker
                    // commands such as READ Complete.
                    LastOperationOK = e.OperationName;
                    switch (e.OperationName) //Name defined in Start Command  
                    {
                        case "SELECT_DOC_MODE":
                            textBox_DALDATRA.Focus();
                            break;
                        case "READ_ROC": //Read Code
                            // The first three bytes form a number with the most significant byte
                            // first. For example 0x01, 0x02, 0x03 gives 3 + 2*256 + 1*65536 =
                            // 66051.
                            m_TELID_NR = (e.Data[2] + e.Data[1] * 256 + e.Data[0] * 65536);
                            ChangeOpStatus(string.Format("TELID®-ID: {0} found", m_TELID_NR), Brushes.LightGreen);
                            break;
                        case "READ_BLOCK_2": //Read Block 2
                            if (e.Data == null) { return; }

                            // && binds tighter than ||, so either two-byte prefix marks the tag as
                            // passive. This branch enables the checkbox but leaves AddCalib as the
                            // user set it.
                            if (e.Data[0] == 0x24 && e.Data[1] == 0x31 || e.Data[0] == 0x50 && e.Data[1] == 0x33 )
                            {
                                IsTELIDpassive = true;

                                checkBox_Calib.Content = "Read/Write Calibration";                                
                                checkBox_Calib.IsEnabled = true;
                            }
                            else if (e.Data[0] == 0x50)
                            {
                                // These prefixes turn calibration off completely: the checkbox is
                                // unchecked and disabled, and AddCalib is forced to false. Any
                                // other block-2 content leaves the checkbox as it was, with
                                // IsTELIDpassive still false.
                                if (e.Data[1] == '1' || e.Data[1] == '2' )
                                {
                                    IsTELIDpassive = AddCalib = false;
                                    checkBox_Calib.Content = "Read/Write Calibration (not supported)";
                                    checkBox_Calib.IsEnabled = false;
                                    checkBox_Calib.IsChecked = false;
                                    checkBox_Calib.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                                    Calib_GroupBox.Visibility = Visibility.Collapsed;
                                }
                            }

                            // The search batch is shared by both operations, so the button whose
                            // Tag is "Cancel" decides which batch follows.
                            if (button_Read.Tag == "Cancel")
                            {
                                StartSendingReadCMD();
                            }
                            else if (button_Write.Tag == "Cancel")
                            {
                                try
                                {
                                    StartSendingWriteCMD(MNRtoWrite);
                                }
                                catch (FormatException)
                                {
                                    // Amplitude or offset is no number: nothing is written, and
                                    // the cancel result (254) puts the buttons back.
                                    Tracer.WriteLine("False convertion Amp/Offset to write");
                                    MessageBox.Show("Amplitude and offset must be numbers.", "Write Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    m_RFIDReader.CancelOperation();
                                }
                            }
                            break;
                        case "READ_BLOCK_3": //Read calibration amplitude block 3
                            if (e.Data == null) { return; }
                            ChangeWriteOpStatus("Amp read", Brushes.PaleGoldenrod);
                            // Kept in tag order for now; READ Complete reverses it before
                            // decoding.
                            m_DataAmp = new List<byte>(e.Data);
                            break;
                        case "READ_BLOCK_4":  //Read calibration offset block 4
                            ChangeWriteOpStatus("Offset read", Brushes.PaleGoldenrod);
                            m_DataOffset = new List<byte>(e.Data);
                            break;
                        case "READ_BLOCK_5": //Read DALDATRA data blocks 5-6
                            ChangeWriteOpStatus("Read started", Brushes.PaleGoldenrod);
                            // Blocks 5 and 6 are appended in order, so the DALDATRA is the 8 bytes of
                            // block 5 then block 6.
                            m_DataDALDATRA.AddRange(e.Data);
                            break;
                        case "READ_BLOCK_6": //Read DALDATRA data blocks 5-6
                            m_DataDALDATRA.AddRange(e.Data);
                            break;
                        // Name-only marker queued last in the read batch, so its result arrives
                        // after blocks 5 and 6 have been appended.
                        case "READ Complete":                            

                            ChangeWriteOpStatus("TELID® Data read", Brushes.LightGreen);
                            textBox_DALDATRA.Text = Converter.ASCII.FromByteArray(m_DataDALDATRA.ToArray());
                            if (IsTELIDpassive && AddCalib)
                            {
                                // The bytes are reversed before BitConverter.ToSingle, which reads
                                // in host order. On a little-endian host, tag bytes 3F 80 00 00
                                // become 00 00 80 3F, which decodes as 1.0. This is the inverse of
                                // the reversal in StartSendingWriteCMD.
                                m_DataAmp.Reverse();
                                textBox_Amp.Text = string.Format("{0}", BitConverter.ToSingle(m_DataAmp.ToArray(), 0));
                                m_DataOffset.Reverse();
                                textBox_Offset.Text = string.Format("{0}", BitConverter.ToSingle(m_DataOffset.ToArray(), 0));
                            }

                            progressbar.IsIndeterminate = false;
                            progressbar.Value = progressbar.Maximum;
                            // Write was disabled when the read started and is enabled again only
                            // here.
                            if ("Cancel" == button_Read.Tag.ToString())
                            {
                                button_Read.Tag = "Start";
                                TextButton_Read.Text = "Read";
                                this.Read_Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/button-icon-auslesen.png", UriKind.Relative));
                                button_Write.IsEnabled = true;
                            }

                            LastOperationOK = string.Empty;
                            break;
                        case "WRITE_BLOCK_3":
                            ChangeWriteOpStatus("Amp. written", Brushes.PaleGoldenrod);
                            break;
                        case "WRITE_BLOCK_4":
                            ChangeWriteOpStatus("Offset written", Brushes.PaleGoldenrod);
                            break;
                        case "WRITE_BLOCK_5":
                            ChangeWriteOpStatus("Writing DALDATRA...", Brushes.PaleGoldenrod);
                            break;
                        case "WRITE_BLOCK_6":
                            ChangeWriteOpStatus("MRN written.", Brushes.PaleGoldenrod);
                            break;
                        case "WRITE Complete":
                            // A passive tag goes on to the calibration read and reaches
                            // FinalizedAndSaveProcess through CALIB Complete; any other tag
                            // finalizes straight away. This depends on IsTELIDpassive alone, not
                            // on AddCalib.
                            if (IsTELIDpassive)
                            {
                                ChangeWriteOpStatus("Data written.", Brushes.Orange);
                                StartReadCalibration();
                            }
                            else
                            {
                                ChangeWriteOpStatus(" Data TELID Written ", Brushes.LightGreen);
                                FinalizedAndSaveProcess();
                            }
                            break;
                        case "START_CALIB":
                            ChangeWriteOpStatus("Reading CALIB...", Brushes.PaleGoldenrod);
                            // Waits on the UI thread for byte 14 of the reply times 10 ms, for
                            // example 25 gives 250 ms and 255 gives 2550 ms. Because Invoke is
                            // synchronous, the communication thread waits as well before the next
                            // result is handled.
                            Thread.Sleep(e.Data[14] * 10);
                            break;
                        case "READ_CALIB":
                            if (e.Data == null) { return; }
                            Tracer.WriteLine($"CALIB Data: {Converter.HEXString.FromByteArray(e.Data, " ")}");
                            // The constructor fills GainValues only when the status byte is 0 and
                            // the reply is long enough; otherwise GainValues stays null.
                            m_TELID_Calib = new TELIDCalibValues(e.Data);
                            break;
                        case "CALIB Complete":
                            ChangeWriteOpStatus("Read CALIB Completed !!", Brushes.LightGreen);
                            FinalizedAndSaveProcess();
                            break;
                        default:
                            break;
                    }
                }
                else if (e.Result == 36)
                {
                    // Results 36 and 63 are dropped without any UI change or logging.
                    return; //do nothing
                }
                else if (e.Result == 63)
                {
                    return;
                }
                else if (e.Result == 254)
                {
                    // LastOperationOK tells apart a cancel during the search from one during the
                    // read or write steps.
                    if (LastOperationOK == "SELECT_DOC_MODE" || LastOperationOK == "")
                    {
                        label_found.Content = "Op. cancelled";
                        label_found.Background = Brushes.Tomato;
                    }
                    else
                    {                        
                        label_Write.Content = "Cancel";
                        label_Write.Background = Brushes.Tomato;
                    }
                    progressbar.IsIndeterminate = false;
                    progressbar.Value = 0.00;

                    // Each button is restored only if it is the one showing Cancel. The Write
                    // button re-enables Read, but the Read branch does not re-enable Write.
                    if ("Cancel" == button_Write.Tag.ToString())
                    {
                        button_Write.Tag = "Start";
                        TextButton_Write.Text = "Write";
                        Write_Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/button-icon-schreiben.png", UriKind.Relative));
                        button_Read.IsEnabled = true;
                    }

                    if ("Cancel" == button_Read.Tag.ToString())
                    {
                        button_Read.Tag = "Start";
                        TextButton_Read.Text = "Read";
                        Read_Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/button-icon-auslesen.png", UriKind.Relative));
                    }
                }
                else if (e.Result == 255)
                {
                    // Only a message is shown; the buttons and progress bar are not changed here.
                    MessageBox.Show(string.Format("{0} Operation was not succesfully", e.OperationName), "Error Information");
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("CommandResultEvent Exception: " + ex.Message);
                Tracer.WriteLine(ex.Message + " : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared end of a write, reached either from WRITE Complete or after CALIB Complete. It
        /// leaves Read enabled and Write disabled, so Write becomes available again only after a
        /// completed read.
        /// </summary>
        private void FinalizedAndSaveProcess()
        {
            progressbar.IsIndeterminate = false;
            progressbar.Value = progressbar.Maximum;
            if ("Cancel" == button_Write.Tag.ToString())
            {
                button_Write.Tag = "Start";
                TextButton_Write.Text = "Write";
                Write_Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/button-icon-schreiben.png", UriKind.Relative));
                button_Read.IsEnabled = true;
                button_Write.IsEnabled = false;
            }
            string ErrorInfo = string.Empty;
            // SaveReport fills ErrorInfo through its ref parameter when saving fails, and that
            // text goes into the message box.
            if(SaveReport(ref ErrorInfo)) {
                    MessageBox.Show("DALDATRA written succesfully", "Information",MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } else {
                MessageBox.Show($"Error : The Logging file can't save.\r\nInfo: {ErrorInfo}", "Save information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
             
            }
            LastOperationOK = String.Empty;
        }
        #endregion

        #region Command
        /// <summary>
        /// Send Stop Script function -> Default mode.
        /// </summary>
        private void StartSendingStopCMD()
        {
            //list to combine all commands
            List<Command> commands = new List<Command>();

            //Sending Create Script Command
            commands.Add(new Command("SELECT_DOC_MODE", m_RFIDReader.getv4Command(0x10, Reader_CMDs.StopScript, new byte[1]), null, new CommandInfo.ErrorHandling(false, true, false)));
            // A single-command batch. Its success result (SELECT_DOC_MODE) is what moves focus to
            // the DALDATRA box.
            this.m_RFIDReader.StartSendingCommands(commands);
            Tracer.WriteLine("StartSendingCommands STOP SCRIPT");
        }

        /// <summary>
        /// Send Reset Command -> Restart Reader in back Special Mode.
        /// </summary>
        private void StartSendingResetCMD()
        {
            //list to combine all commands
            List<Command> commands = new List<Command>();

            //Sending Create Script Command
            commands.Add(new Command("RESET", m_RFIDReader.getv4Command(0x10, Reader_CMDs.SoftReset, new byte[1]), null, new CommandInfo.ErrorHandling(true, true, false)));

            // Queued from Window_Closing after the result handlers have been detached, so its
            // result is not processed by this window.
            this.m_RFIDReader.StartSendingCommands(commands);
            Tracer.WriteLine("StartSendingCommands RESET");
        }

        /// <summary>
        /// Send Start Script function to search TELID
        /// </summary>
        private void StartSearchingTELID()
        {
            //list to combine all commands
            List<Command> commands = new List<Command>();
            //add Commands

            commands.Add(new Command("READ_ROC", m_RFIDReader.get3000Command(0xA1, null), null, new CommandInfo.ErrorHandling(false, true, false)));
            // Queued right after READ_ROC in the same batch. Its result handler decides the tag
            // type and queues the read or write batch.
            commands.Add(new Command("READ_BLOCK_2", m_RFIDReader.get3000Command(0xA3, new byte[] { 2 }), null, new CommandInfo.ErrorHandling(false, true, false)));
            m_RFIDReader.StartSendingCommands(commands);

            Tracer.WriteLine(" Search Commands (ROC + PC/VC ) send");
        }

        /// <summary>
        /// Send DALDATRA values to Write in TELID
        /// Block 3 - ( Optional: TELID passive Calibration Amplitude )
        /// Block 4 - ( Optional: TELID passive Calibration Offset )
        /// Block 5 - DALDATRA Values 4Byte
        /// Block 6 - DALDATRA Values 4Byte
        /// Complete
        /// </summary>
        private void StartSendingWriteCMD(byte[] _dataToWrite)
        {
            // Builds the write batch: READ_ROC again, optional blocks 3 and 4, blocks 5 and 6,
            // then a name-only WRITE Complete marker whose result triggers the next step.
            // float.Parse uses the current culture's decimal separator.
            List<Command> commands = new List<Command>();
            List<byte> _ampBuffer = new List<byte>();
            List<byte> _offsetBuffer = new List<byte>();

            commands.Add(new Command("READ_ROC", m_RFIDReader.get3000Command(0xA1, null), null, new CommandInfo.ErrorHandling(false, true, false)));

            // IsTELIDpassive comes from this write's block-2 read; float.Parse throws on empty or
            // bad text, and the READ_BLOCK_2 handler catches it.
            if (IsTELIDpassive && AddCalib)
            {
                // Float bytes are reversed before sending. On a little-endian host 1.5f gives 00
                // 00 C0 3F, which is sent as 3F C0 00 00 after the block number 3.
                _ampBuffer = (BitConverter.GetBytes(float.Parse(textBox_Amp.Text))).ToList();
                _ampBuffer.Reverse();
                commands.Add(new Command("WRITE_BLOCK_3", m_RFIDReader.get3000Command(0xA2, new byte[] {0x03, _ampBuffer[0],_ampBuffer[1],_ampBuffer[2],_ampBuffer[3] }), null, new CommandInfo.ErrorHandling(false, true, false)));

                _offsetBuffer = (BitConverter.GetBytes(float.Parse(textBox_Offset.Text))).ToList();
                _offsetBuffer.Reverse();
                commands.Add(new Command("WRITE_BLOCK_4", m_RFIDReader.get3000Command(0xA2, new byte[] { 0x04, _offsetBuffer[0], _offsetBuffer[1], _offsetBuffer[2], _offsetBuffer[3] }), null, new CommandInfo.ErrorHandling(false, true, false)));               
            }

            // Block 5 takes bytes 0 to 3 and block 6 takes bytes 4 to 7 of the padded text, in
            // order. This relies on the array holding at least eight bytes.
            commands.Add(new Command("WRITE_BLOCK_5", m_RFIDReader.get3000Command(0xA2, new byte[] { 0x05, _dataToWrite[0],_dataToWrite[1],_dataToWrite[2],_dataToWrite[3]}), null, new CommandInfo.ErrorHandling(false, true, false)));           
            commands.Add(new Command("WRITE_BLOCK_6", m_RFIDReader.get3000Command(0xA2, new byte[] { 0x06, _dataToWrite[4], _dataToWrite[5], _dataToWrite[6], _dataToWrite[7] }), null, new CommandInfo.ErrorHandling(false, true, false)));
            
            commands.Add(new Command("WRITE Complete"));
            m_RFIDReader.StartSendingCommands(commands);
            Tracer.WriteLine("StartSendingCommands Write procedure");
        }

        /// <summary>
        /// Send Read Block 
        /// Block 3 - ( Optional: TELID passive Calibration data)
        /// Block 4 - ( Optional: TELID passive Calibration data)
        /// Block 5 - DALDATRA values 4Byte
        /// Block 6 - DALDATRA values 4Byte
        /// Complete
        /// </summary>
        private void StartSendingReadCMD()
        {
            // Reading starts at block 5 unless calibration applies to a passive tag.
            byte block = 0x05;

            List<Command> commands = new List<Command>();

            commands.Add(new Command("READ_ROC", m_RFIDReader.get3000Command(0xA1, null), null, new CommandInfo.ErrorHandling(false, true, false)));

            if (IsTELIDpassive && AddCalib)
            {
                // Starting at block 3 adds the amplitude and offset reads before the DALDATRA blocks 5
                // and 6.
                block = 0x03;
            }

            for (byte _block = block; _block <= 6; _block++)
            {
                // The command names are built as READ_BLOCK_3 to READ_BLOCK_6 and must match the
                // case labels in the result handler exactly. With calibration this gives blocks 3,
                // 4, 5 and 6; without it, blocks 5 and 6.
                commands.Add(new Command($"READ_BLOCK_{_block}", m_RFIDReader.get3000Command(0xA3, new byte[] {_block}), null, new CommandInfo.ErrorHandling(false, true, false)));
            }
            commands.Add(new Command("READ Complete"));
            m_RFIDReader.StartSendingCommands(commands);
            Tracer.WriteLine("StartSendingCommands Read procedure");
        }

        private void StartReadCalibration()
        {
            List<Command> commands = new List<Command>();
            byte _command = 0xBD;
            byte[] resetCommand = new byte[2] { 0xFF, 0x00 };
            byte[] startCommand = new byte[3] { 0x04, 0x00, 0x01 };              


            // START_CALIB's handler waits before the READ_CALIB result is handled, and CALIB
            // Complete then finalizes and saves. These commands are given no explicit error
            // handling.
            commands.Add(new Command("START_CALIB", m_RFIDReader.get3000Command(_command, startCommand)));
            commands.Add(new Command("READ_CALIB", m_RFIDReader.get3000Command(_command,resetCommand)));
            commands.Add(new Command("CALIB Complete"));

            m_RFIDReader.StartSendingCommands(commands);
            Tracer.WriteLine("StartSendingCommands Read TELID CALIBRATION procedure");
        }
        #endregion

        #region Report files
        private bool SaveReport(ref string XMLMessage)
        {
            DateTime date = DateTime.Now;
            // The file name is the same every time (DALDATRA_ReportInfo_TELID), with a .csv or
            // .xml extension. It is joined to ReportPath with no separator added, so ReportPath
            // must end with one.
            string fileName = InfoApp.ReportFormat.Format_Report == FormatFile.CSV ? string.Format("{0}_ReportInfo_{1}", "DALDATRA", "TELID") + ".csv" : string.Format("{0}_ReportInfo_{1}", "DALDATRA", "TELID") + ".xml";
            XMLMessage = string.Empty;

            try
            {
                switch (InfoApp.ReportFormat.Format_Report)
                {
                    case FormatFile.CSV:
                        // For CSV, a header is written only when the file does not exist yet;
                        // after that each save appends one entry.
                        CSVReport csv = new CSVReport($"{InfoApp.ReportPath}{fileName}");

                        if (!microsensys.DevTools.File.Exists($"{InfoApp.ReportPath}{fileName}"))
                        {
                            return csv.AddHeaderAndInfo(new ReportInfo(date, m_TELID_NR, Converter.ASCII.FromByteArray(MNRtoWrite), m_TELID_Calib));
                        }
                        else
                        {
                            return csv.AddInfo(new ReportInfo(date, m_TELID_NR, Converter.ASCII.FromByteArray(MNRtoWrite), m_TELID_Calib));
                        }

                       

                    case FormatFile.XML:
                        // For XML, an existing file is loaded into ReportList, replacing what was
                        // in memory, and the whole list is saved again with the new entry. A load
                        // failure returns false without saving.
                        if (microsensys.DevTools.File.Exists($"{InfoApp.ReportPath}{fileName}"))
                        {
                            if (microsensys.DevTools.Serializer.XML.LoadFromXML($"{InfoApp.ReportPath}{fileName}", ref ReportList, ref XMLMessage))
                            {
                                ReportList.ListReport.Add(new ReportInfo(date, m_TELID_NR, Converter.ASCII.FromByteArray(MNRtoWrite), m_TELID_Calib));
                            }
                            else
                            {
                                Tracer.WriteLine("Logging Datei can't open - " + XMLMessage);
                                return false;
                            }
                        }
                        else
                        {
                            // When the file is missing, the list kept from earlier saves in this
                            // session is written, or a new one if none exists yet.
                            if (ReportList == null)
                            {
                                ReportList = new FileReport();
                                Tracer.WriteLine("List of Report not defined. Default created");
                            }
                            ReportList.ListReport.Add(new ReportInfo(date, m_TELID_NR, Converter.ASCII.FromByteArray(MNRtoWrite),m_TELID_Calib));
                        }

                        if (microsensys.DevTools.Serializer.XML.SaveToXML($"{InfoApp.ReportPath}{fileName}", ReportList, ref XMLMessage))
                        {
                            Tracer.WriteLine("Report DALDATRA information saved succesfully");
                            return true;
                        }
                        else
                        {
                            Tracer.WriteLine("Logging Datei can't saved - " + XMLMessage);
                            return false;
                        }
                    default:
                        return false; //Not defined

                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from CSV writing, is logged and reported as a
                // failed save.
                Tracer.WriteLine("Saving ReportInfo XML: " + ex.ToString());
                return false;
            }
            
        }

        private void CheckReportFolder()
        {
            // Called once from the constructor, so a folder removed while the program runs is not
            // recreated here.
            if (!microsensys.DevTools.Folder.Exists(InfoApp.ReportPath))
            {
                microsensys.DevTools.Folder.Create(InfoApp.ReportPath);
                Tracer.WriteLine($"Report Folder was created : {InfoApp.ReportPath}");
            }
        }
        #endregion

        #region UI visual Functions
        /// <summary>
        /// Visual Information about Operation Status 
        /// </summary>
        /// <param name="_status"> OP. String</param>
        private void ChangeOpStatus(string _status, Brush _ColorStatus)
        {
            // label_found shows search and tag status: searching, tag found, or cancelled during
            // the search.
            label_found.Content = _status;
            label_found.Background = _ColorStatus;
        }

        /// <summary>
        /// Visual Information about Write Operation Status 
        /// </summary>
        /// <param name="_info">OP. String</param>
        private void ChangeWriteOpStatus(string _info, Brush _ColorStatus)
        {
            // label_Write shows the progress of the read, write and calibration steps.
            label_Write.Content = _info;
            label_Write.Background = _ColorStatus;
        }

        /// <summary>
        /// Visual Information about Reader Status 
        /// </summary>
        /// <param name="_col">Color Description</param>
        /// <param name="_text">Text Description</param>
        private void ChangeReaderStatus(Brush _col, string _text)
        {
            // The status bar colour and text reflect the reader connection state.
            this.StatusLabel_Color.Background = _col;
            this.StatusLabel_State.Content = _text;
        }

        #endregion

       
    }
}
