// Stand-in for the reader's SDK (microsensys.DevTools.Communication): connection settings, reader states and event data.
using System;
using System.IO;

namespace microsensys.DevTools.Communication
{
    public class ReaderConnectionSettings
    {
        private static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "ReaderConnectionSettings.xml");

        public int InterfaceType { get; set; }
        public int PortType { get; set; }
        public int ProtocolType { get; set; }
        public int AutoOff { get; set; }
        public int TagSystem { get; set; }

        public static bool ExistReaderConnectionSettings()
        {
            return System.IO.File.Exists(SettingsPath);
        }

        /// <summary>
        /// The settings from ReaderConnectionSettings.xml beside the program, or new ones when it cannot be read.
        /// </summary>
        public static ReaderConnectionSettings Load()
        {
            ReaderConnectionSettings settings = new ReaderConnectionSettings();
            string message = string.Empty;
            Serializer.XML.LoadFromXML(SettingsPath, ref settings, ref message);
            return settings;
        }
    }

    public enum ReaderState
    {
        Connected,
        Disconnected,
        ERRORPort
    }

    public class ReaderInformationEventArgs : EventArgs
    {
        public ReaderInformationEventArgs(ReaderState state, int readerID)
        {
            readerState = state;
            readerIDAsInteger = readerID;
        }

        public ReaderState readerState { get; }
        public int readerIDAsInteger { get; }
    }

    public class CommandResultEventArgs : EventArgs
    {
        public CommandResultEventArgs(string operationName, int result, byte[] data)
        {
            OperationName = operationName;
            Result = result;
            Data = data;
        }

        public string OperationName { get; }
        public int Result { get; }
        public byte[] Data { get; }
    }
}

namespace microsensys.DevTools.Communication.Protocols.iIDv4
{
    public enum Reader_CMDs : byte
    {
        StopScript = 0x01,
        SoftReset = 0x02
    }
}
