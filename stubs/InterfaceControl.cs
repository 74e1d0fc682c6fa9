// Stand-in for the reader's SDK (microsensys.DevTools.Communication.InterfaceControl) and for the RFID reader itself:
// no port is opened; one background thread answers the queued commands from one simulated tag held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using microsensys.DevTools.Communication.Protocols.iIDv4;

namespace microsensys.DevTools.Communication.InterfaceControl
{
    public class CommandInfo
    {
        /// <summary>
        /// Taken as the callers give it; the stand-in has no errors to handle.
        /// </summary>
        public class ErrorHandling
        {
            public ErrorHandling(bool first, bool second, bool third)
            {
            }
        }
    }

    public class Command
    {
        public Command(string name) : this(name, null)
        {
        }

        public Command(string name, byte[] bytes) : this(name, bytes, null, null)
        {
        }

        /// <summary>
        /// This stub ignores the answer and error-handling arguments and keeps only the name and
        /// bytes.
        /// </summary>
        public Command(string name, byte[] bytes, object answer, CommandInfo.ErrorHandling errorHandling)
        {
            Name = name;
            Bytes = bytes;
        }

        public string Name { get; }
        public byte[] Bytes { get; }
    }

    public class InterfaceControl : IDisposable
    {
        public delegate void ReaderInformationEventHandler(object sender, ReaderInformationEventArgs e);
        public delegate void CommandResultEventHandler(object sender, CommandResultEventArgs e);

        public event ReaderInformationEventHandler ReaderInformationChanged;
        public event CommandResultEventHandler CommandResultChanged;

        private const int ReaderID = 1001;
        private const int ResultCancelled = 254;

        private readonly object m_Lock = new object();
        private readonly Queue<List<Command>> m_Queue = new Queue<List<Command>>();
        private readonly SimulatedTag m_Tag = new SimulatedTag();
        private Thread m_Thread;
        private bool m_Cancel;
        private bool m_Stop;

        /// <summary>
        /// The settings argument is ignored here, and OpenPort opens no port. The stub answers from
        /// a tag held in memory rather than talking to a reader over the configured interface.
        /// </summary>
        public InterfaceControl(ReaderConnectionSettings settings)
        {
        }

        public bool LogExceptionEnabled { get; set; }

        public bool OpenPort()
        {
            return true;
        }

        public bool StartCommunicationThread(bool start)
        {
            if (!start || m_Thread != null)
            {
                return false;
            }
            m_Thread = new Thread(Communicate) { IsBackground = true };
            m_Thread.Start();
            return true;
        }

        public void StartSendingCommands(List<Command> commands)
        {
            lock (m_Lock)
            {
                m_Queue.Enqueue(commands);
                Monitor.Pulse(m_Lock);
            }
        }

        public byte[] get3000Command(byte command, byte[] data)
        {
            return new[] { command }.Concat(data ?? Array.Empty<byte>()).ToArray();
        }

        public byte[] getv4Command(byte address, Reader_CMDs command, byte[] data)
        {
            return new[] { address, (byte)command }.Concat(data ?? Array.Empty<byte>()).ToArray();
        }

        /// <summary>
        /// Stops the running list; the thread then drops the queued lists and raises result 254.
        /// </summary>
        public void CancelOperation()
        {
            lock (m_Lock)
            {
                m_Cancel = true;
                Monitor.Pulse(m_Lock);
            }
        }

        public void Dispose()
        {
            lock (m_Lock)
            {
                m_Stop = true;
                Monitor.Pulse(m_Lock);
            }
        }

        private void Communicate()
        {
            ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.Connected, ReaderID));
            while (true)
            {
                List<Command> commands = null;
                lock (m_Lock)
                {
                    while (!m_Stop && !m_Cancel && m_Queue.Count == 0)
                    {
                        Monitor.Wait(m_Lock);
                    }
                    if (m_Stop)
                    {
                        return;
                    }
                    if (m_Cancel)
                    {
                        m_Cancel = false;
                        m_Queue.Clear();
                    }
                    else
                    {
                        commands = m_Queue.Dequeue();
                    }
                }
                if (commands == null)
                {
                    CommandResultChanged?.Invoke(this, new CommandResultEventArgs("CANCEL", ResultCancelled, null));
                    continue;
                }
                foreach (Command command in commands)
                {
                    lock (m_Lock)
                    {
                        if (m_Cancel || m_Stop)
                        {
                            break;
                        }
                    }
                    CommandResultChanged?.Invoke(this, new CommandResultEventArgs(command.Name, 0, m_Tag.Answer(command.Bytes)));
                }
            }
        }
    }

    /// <summary>
    /// The one tag in the simulated reader's field: its ID, its 4-byte blocks and its calibration replies.
    /// </summary>
    internal class SimulatedTag
    {
        private static readonly byte[] ID = { 0x01, 0x02, 0x03 };
        private const byte WaitTime = 5;
        private const int CalibReplySize = 84;

        private readonly Dictionary<byte, byte[]> m_Blocks = new Dictionary<byte, byte[]>
        {
            [2] = new byte[] { 0x24, 0x31, 0x00, 0x00 }
        };

        public byte[] Answer(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            switch (bytes[0])
            {
                case 0xA1:
                    return (byte[])ID.Clone();
                case 0xA3:
                    return m_Blocks.TryGetValue(bytes[1], out byte[] block) ? (byte[])block.Clone() : new byte[4];
                case 0xA2:
                    m_Blocks[bytes[1]] = bytes.Skip(2).Take(4).ToArray();
                    return null;
                case 0xBD when bytes[1] == 0x04:
                    byte[] start = new byte[15];
                    start[14] = WaitTime;
                    return start;
                case 0xBD when bytes[1] == 0xFF:
                    // Gain status 0, then zeroed gain values and linearity data.
                    return new byte[CalibReplySize];
                default:
                    return null;
            }
        }
    }
}
