// Stand-in for the ASCOM Platform: the exceptions that the driver throws.
using System;

namespace ASCOM
{
    /// <summary>
    /// Constructors here that take only a message set no HResult, so it stays the default of
    /// Exception. In the ASCOM Platform each exception carries an ASCOM error number, for example
    /// 0x80040407 for NotConnectedException.
    /// </summary>
    public class DriverException : Exception
    {
        public DriverException(string message) : base(message)
        {
        }

        public DriverException(string message, int number, Exception inner) : base(message, inner)
        {
            HResult = number;
        }
    }

    public class NotConnectedException : DriverException
    {
        public NotConnectedException(string message) : base(message)
        {
        }
    }

    public class MethodNotImplementedException : DriverException
    {
        public MethodNotImplementedException(string method) : base(method + " is not implemented in this driver.")
        {
        }
    }

    public class PropertyNotImplementedException : DriverException
    {
        public PropertyNotImplementedException(string property) : base(property + " is not implemented in this driver.")
        {
        }

        public PropertyNotImplementedException(string property, bool accessorSet)
            : base("Property " + (accessorSet ? "write " : "read ") + property + " is not implemented in this driver.")
        {
        }
    }

    public class InvalidOperationException : DriverException
    {
        public InvalidOperationException(string message) : base(message)
        {
        }
    }

    public class SlavedException : DriverException
    {
        public SlavedException(string message) : base(message)
        {
        }
    }

    public class InvalidValueException : DriverException
    {
        public InvalidValueException(string message) : base(message)
        {
        }
    }
}
