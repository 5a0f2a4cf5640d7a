/*
 * Talks to an ET312 over a serial port with fixed settings, sharing one instance through
 * GetET312Controller. Connect opens the port, runs Hello, then Sync, which stores byte 1 of its
 * reply as the XOR key m_Mod and marks the link synced. Later commands such as GetLevel_A are
 * XORed with that key by DoMod before writing. Each exchange writes a command, then blocks in
 * WaitResponse, which combines the DataReceived event with the port's buffered byte count to read
 * a fixed-length reply or time out.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace SolvoTra.ExternalDevices
{
    public class ET312 : IDisposable
    {
        /// <summary>
        /// Private, so instances come only from GetET312Controller; port name, speed and framing
        /// are fixed here before any Open.
        /// </summary>
        private ET312()
        {
            m_Response = new ManualResetEvent(false);
            m_SerialPort = new SerialPort();
            m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
            m_SerialPort.PortName = "COM4";
            m_SerialPort.BaudRate = 19200;
            m_SerialPort.DataBits = 8;
            m_SerialPort.StopBits = StopBits.One;
            m_SerialPort.Parity = Parity.None;
        }

        /// <summary>
        /// Returns true only if the port opens and both Hello and Sync succeed; after a failed
        /// handshake the port is closed again. The two GetLevel_A results are discarded.
        /// </summary>
        public bool Connect()
        {
            // Already Looking at a serial port, close it
            if (m_SerialPort.IsOpen)
            {
                m_SerialPort.Close();
            }

            // Cleared before reopening so Connected stays false until Sync succeeds on this
            // connection.
            m_Synced = false;

            // Attempt to open the serial port
            try
            {
                m_SerialPort.Open();
            }
            catch (Exception)
            {
                return false;
            }

            // If the serial port is not open, report failure
            if (!m_SerialPort.IsOpen) return false;
            if (!Hello())
            {
                m_SerialPort.Close();
                return false;
            }

            // Pause for stuff to flow thru the board
            System.Threading.Thread.Sleep(100);

            // Attempt to sync
            if (!Sync())
            {
                m_SerialPort.Close();
                return false;
            }

            // Pause for stuff to flow thru the board
            System.Threading.Thread.Sleep(100);

            GetLevel_A();
            GetLevel_A();

            return true;

        }

        /// <summary>
        /// Returns early when the port is already closed, so repeated calls, as from Dispose, only
        /// clear the flag.
        /// </summary>
        public void Disconnect()
        {
            m_Synced = false;

            if (!m_SerialPort.IsOpen) return;
            m_SerialPort.Close();
        }

        private bool Hello()
        {
            if (!m_SerialPort.IsOpen) return false;

            byte[] Command;
            byte[] Response;

            // The reply must be exactly one byte equal to 0x07 within five seconds.
            Command = new byte[] { 0x00 };

            m_SerialPort.Write(Command, 0, Command.Length);

            Response = new byte[1];

            if (!WaitResponse(Response, 5000)) return false;
            if (Response[0] != 0x07) return false;

            return true;
        }

        private bool Sync()
        {
            if (!m_SerialPort.IsOpen) return false;

            byte[] Command;
            byte[] Response;

            // CalcSum overwrites the last byte: 0x2F + 0x00 gives 0x2F, so 0x2F 0x00 0x2F is sent.
            Command = new byte[] { 0x2F, 0x00, 0x00 };
            CalcSum(Command);
            m_SerialPort.Write(Command, 0, Command.Length);

            Response = new byte[0x03];

            if (!WaitResponse(Response, 5000)) return false;
            if (!CheckSum(Response)) return false;
            if (Response[0] != 0x21) return false;

            // Until this runs m_Mod is zero, and XOR with zero leaves bytes unchanged.
            m_Mod = Response[1];
            m_Synced = true;

            return true;
        }

        private byte GetLevel_A()
        {
            // Returns 0 when not connected and on any bad reply, so 0 cannot be told apart from a
            // real zero level.
            if (!Connected) return 0;

            byte[] Command = { 0x69, 0x15, 0xF0, 0x74 };

            // The command is masked in place; the reply is checked and decoded without unmasking.
            DoMod(Command);
            m_SerialPort.Write(Command, 0, Command.Length);

            byte[] Response = new byte[] { 0x00, 0x00, 0x00 };

            if (!WaitResponse(Response, 5000)) return 0;
            if (Response[0] != 0x22) return 0;

            // For example byte 1 = 0xC0 (192) gives (192 - 128) * 2 = 128.
            return (byte)((Response[1] - 128) * 2);
        }

        private void DoMod(byte[] Message)
        {
            for (int i = 0; i < Message.Length; i++)
                Message[i] ^= m_Mod;
        }

        /// <summary>
        /// The sum wraps modulo 256 because it is a byte; under two bytes there is no room for data
        /// plus sum.
        /// </summary>
        private bool CheckSum(byte[] Message)
        {
            if (Message.Length < 2) return false;

            byte Sum = Message[0];

            for (int i = 1; i < Message.Length - 1; i++)
                Sum += Message[i];

            if (Message[Message.Length - 1] != Sum) return false;

            return true;
        }

        /// <summary>
        /// Writes the same wrapping sum CheckSum recomputes; shorter messages are left unchanged.
        /// </summary>
        private void CalcSum(byte[] Message)
        {
            if (Message.Length < 2) return;

            byte Sum = Message[0];

            for (int i = 1; i < Message.Length - 1; i++)
                Sum += Message[i];

            Message[Message.Length - 1] = Sum;
        }


        public static ET312 GetET312Controller()
        {
            if (m_ET312Instance == null)
            {
                m_ET312Instance = new ET312();
            }

            return m_ET312Instance;
        }

        /// <summary>
        /// Each wait gets the full Timeout, so up to twice Timeout can pass. The final reset makes
        /// the next exchange wait for new data.
        /// </summary>
        private bool WaitResponse(byte[] Response, int Timeout)
        {
            if (!m_Response.WaitOne(Timeout, false))
                return false;

            // One DataReceived signal can arrive before the full reply, so if too few bytes are
            // buffered the event is reset and one more signal is awaited, unless the rest came
            // before the reset (its signal is gone then).
            if (m_SerialPort.BytesToRead < Response.Length)
            {
                m_Response.Reset();

                if (m_SerialPort.BytesToRead < Response.Length && !m_Response.WaitOne(Timeout, false))
                    return false;
            }

            int read = m_SerialPort.Read(Response, 0, Response.Length);

            // SerialPort.Read can return fewer bytes than asked; that counts as failure.
            if (read != Response.Length) return false;

            m_Response.Reset();

            return true;
        }

        /// <summary>
        /// Raised on a port worker thread; it only signals, and WaitResponse does the reading.
        /// </summary>
        private void m_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            m_Response.Set();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Disconnect();
        }

        #endregion

        private SerialPort m_SerialPort;
        private ManualResetEvent m_Response;
        private byte m_Mod;
        private bool m_Synced;
        private Random m_Rand = new Random();

        private static ET312 m_ET312Instance = null;
        /// <summary>
        /// True only after a successful Sync on a port that is still open.
        /// </summary>
        public bool Connected
        {
            get
            {
                return (m_SerialPort.IsOpen && m_Synced);
            }
        }
    }
}
