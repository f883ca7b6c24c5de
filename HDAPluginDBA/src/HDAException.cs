/*
 * An exception that carries an OPC result code alongside its message, built either from text or by
 * wrapping an inner exception and reusing its message; OpcError returns the code.
 */
using System;

using Tellano.IxrivioOPC.IxrivioConnection;

namespace HDAPluginDBA
{
    /// <summary>
    /// Summary description for HDAException.
    /// </summary>
    public class HDAException : Exception
    {
        private int opcError = 0;

        public HDAException(int rtc, string msg) : base(msg)
        {
            opcError = rtc;
        }

        public HDAException(int rtc, Exception ex)
            : base(ex.Message, ex)
        {
            opcError = rtc;
        }

        public int OpcError
        {
            get
            {
                return opcError;
            }
        }
    }
}
