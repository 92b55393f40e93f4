/*
 * Reads from and writes to a serial port, passing both directions through RunTask so the work
 * happens in DoOnDataReceived and DoSend. The constructor starts the active object, builds the
 * port, subscribes to DataReceived and opens it. Each event reads the bytes waiting at that moment
 * and hands them as a new array to endReceiveBuffer. Send writes a slice and reports its length to
 * endSend. Both paths return false once Dispose has set serialPort to null.
 */
using System;
using System.IO.Ports;
using Calrevel.ThreadWrapper;

namespace Calrevel.Network
{
    public class SerialPortListener : ActiveObject, IDisposable
    {
        #region IDisposable Implementation

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SerialPortListener()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && (serialPort != null))
            {
                try
                {
                    serialPort.Close();
                }
                catch (Exception) { /** already closed **/ }

                serialPort.Dispose();
            }

            // Shutdown the base class
            base.ShutdownActiveObject();

            // Indicate that the instance has been disposed.
            _disposed = true;
            // With the field cleared, later DoOnDataReceived and DoSend calls return false at
            // their null check.
            serialPort = null;
        }

        #endregion IDisposable Implementation

        private bool isDone = false;
        SerialPort serialPort;
        private EndIOCallbacks endIOCallbacks;

        public SerialPortListener(String portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake, EndIOCallbacks endIOCallbacks)
        {
            StartupActiveObject("SerialPortListener");

            serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);

            serialPort.Handshake = handshake;
            // The handler is attached and endIOCallbacks is stored before Open, so data arriving
            // straight away finds both in place.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
            this.endIOCallbacks = endIOCallbacks;

            serialPort.Open();
        }

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var commandResult = new ActiveObject.CommandResult {Success = false};

            RunTask(
                () => { return new ActiveObject.CommandResult {Success = DoOnDataReceived() }; },
                commandResult
            );
        }

        private bool DoOnDataReceived()
        {
            if (null == serialPort)
                return false;

            // This is a snapshot of the waiting bytes. Bytes that arrive during the read are left
            // for a later event.
            int bytesToRead = serialPort.BytesToRead;
            if (bytesToRead == 0)
            {
                // With nothing waiting, no callback is made and isDone is set to false.
                isDone = false;
                return false;
            }

            // Read in the data

            byte[] buffer = new Byte[bytesToRead];
            try
            {
                // A short read hands on only the bytes it read.
                int bytesRead = serialPort.Read(buffer, 0, buffer.Length);
                // For example, 10 bytes reported but 6 read gives a 6-byte array.
                if (bytesRead != bytesToRead)
                    Array.Resize(ref buffer, bytesRead);
            }
            catch (Exception)
            {
                // A failed read drops the data and makes no callback.
                return false;
            }

            if (endIOCallbacks.endReceiveBuffer != null)
            {
                // Each event allocates a new array, so the callee may keep it.
                endIOCallbacks.endReceiveBuffer(buffer);
            }
             return true;
        }
        
        public void Send(byte[] buffer, int offset, int length)
        {
            var commandResult = new ActiveObject.CommandResult { Success = false };

            // The lambda captures buffer itself, not a copy, so DoSend writes whatever that array
            // holds when it runs.
            RunTask(
                () => { return new ActiveObject.CommandResult { Success = DoSend(buffer, offset, length) }; },
                commandResult
            );
        }

        private bool DoSend(byte[] buffer, int offset, int length)
        {
            if (null == serialPort)
                return false ;
            try
            {
                serialPort.Write(buffer,offset, length);
            }
            catch (Exception)
            {
                return false;
            }

            // endSend gets the requested length because Write returns no count. A failed write
            // skips the callback.
            if (endIOCallbacks.endSend != null)
            {
                endIOCallbacks.endSend(length);
            }
            return true;
        }

        public bool IsDone { get { return isDone; } set { isDone = value; } }
    }
}
