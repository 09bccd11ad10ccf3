/*
 * Creates and opens Modbus master protocol objects held by a native library, reached through
 * P/Invoke calls into mbusmaster.net.dll. Each concrete class's constructor asks the library for a
 * protocol object, stores the returned handle in the inherited mbusHdl field, and throws when that
 * handle is zero; every later call passes the handle back. The serial classes keep port name, baud
 * rate, framing and parity in fields that reach the library only when openProtocol runs. The TCP
 * classes keep the host name the same way but send the port number to the library at once.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenveTro.Modbus.Master
{
    /// <summary>
    /// Base for the serial variants; the SER_ constants are the values its dataBits, stopBits and
    /// parity fields expect, and the subclass constructor supplies the native handle.
    /// </summary>
    public abstract class MbusSerialMasterProtocol : MbusMasterFunctions
    {
		public const int SER_DATABITS_7 = 7;
		public const int SER_DATABITS_8 = 8;
		public const int SER_STOPBITS_1 = 1;
		public const int SER_STOPBITS_2 = 2;
		public const int SER_PARITY_NONE = 0;
		public const int SER_PARITY_ODD  = 1;
		public const int SER_PARITY_EVEN = 2;

		/// <summary>
		/// Backing fields read by openProtocol; setting a property here does not change an already
		/// opened connection, only what the next openProtocol call sends.
		/// </summary>
		protected string fPortName;
		protected int fBaudRate;
		protected int fDataBits;
		protected int fStopBits;
		protected int fParity;


		public string portName
		{
			get
			{
				return(this.fPortName);
			}

			set
			{
				this.fPortName = value;
			}
		}


		public int baudRate
		{
			get
			{
				return(this.fBaudRate);
			}

			set
			{
				this.fBaudRate = value;
			}
		}



		public int dataBits
		{
			get
			{
				return(this.fDataBits);
			}

			set
			{
				this.fDataBits = value;
			}
		}


		public int stopBits
		{
			get
			{
				return(this.fStopBits);
			}

			set
			{
				this.fStopBits = value;
			}
		}


		public int parity
		{
			get
			{
				return(this.fParity);
			}

			set
			{
				this.fParity = value;
			}
		}


		/// <summary>
		/// Unless the caller changes the properties or uses the five-argument openProtocol, these
		/// give COM1 at 19200 baud with 8 data bits, even parity and one stop bit.
		/// </summary>
		protected MbusSerialMasterProtocol()
		{
			/* Default values */
			this.fPortName = "COM1";
			this.fParity = MbusSerialMasterProtocol.SER_PARITY_EVEN;
			this.fDataBits = MbusSerialMasterProtocol.SER_DATABITS_8;
			this.fStopBits = MbusSerialMasterProtocol.SER_STOPBITS_1;
			this.fBaudRate = 19200;
		}

        /// <summary>
        /// CharSet.Unicode marshals portName to the native function as a UTF-16 string; the int
        /// result goes back to the caller unchanged.
        /// </summary>
        [DllImport("mbusmaster.net.dll", CharSet = CharSet.Unicode)]
		private static extern int mbusMaster_openSerialProtocol(IntPtr mbusHdl, string portName, int baudRate,
                                                         int dataBits, int stopBits, int parity);

		public int openProtocol()
		{
            return(MbusSerialMasterProtocol.mbusMaster_openSerialProtocol(this.mbusHdl, this.fPortName, this.fBaudRate, this.fDataBits, this.fStopBits, this.fParity));
		}


		/// <summary>
		/// Stores the arguments before opening, so they remain as the property values and a later
		/// parameterless openProtocol reuses them.
		/// </summary>
		public int openProtocol(string portName, int baudRate, int dataBits, int stopBits, int parity)
		{
			this.fPortName = portName;
			this.fBaudRate = baudRate;
			this.fDataBits = dataBits;
			this.fStopBits = stopBits;
			this.fParity = parity;

            return (MbusSerialMasterProtocol.mbusMaster_openSerialProtocol(this.mbusHdl, this.fPortName, this.fBaudRate, this.fDataBits, this.fStopBits, this.fParity));
		}

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_enableRs485Mode(IntPtr mbusHdl, int rtsDelay);

        /// <summary>
        /// Passes rtsDelay straight to the library for this handle; the wrapper keeps no copy of
        /// it.
        /// </summary>
        public int enableRs485Mode(int rtsDelay)
        {
            return MbusSerialMasterProtocol.mbusMaster_enableRs485Mode(this.mbusHdl, rtsDelay);
        }
	}


    public class MbusAsciiMasterProtocol : MbusSerialMasterProtocol
    {
        public MbusAsciiMasterProtocol()
        {
            // A zero handle is reported as OutOfMemoryException, so no object with an unusable
            // handle is returned.
            this.mbusHdl = MbusAsciiMasterProtocol.mbusMaster_createAsciiProtocol();

            if (this.mbusHdl.Equals(IntPtr.Zero))
            {
                throw new System.OutOfMemoryException("Instanciation of protocol object failed");
            }
        }

        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_createAsciiProtocol();
    }


    public class MbusRtuMasterProtocol : MbusSerialMasterProtocol
    {
        public MbusRtuMasterProtocol()
        {
            this.mbusHdl = MbusRtuMasterProtocol.mbusMaster_createRtuProtocol();

            if (this.mbusHdl.Equals(IntPtr.Zero))
            {
                throw new OutOfMemoryException("Instanciation of protocol object failed");
            }
        }

        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_createRtuProtocol();
    }


    /// <summary>
    /// The host name is cached in fHostName like the serial settings, but the port is not cached:
    /// each subclass's port property reads and writes the value held in the native object through
    /// getPort and setPort.
    /// </summary>
    public abstract class MbusTcpBaseMasterProtocol : MbusMasterFunctions
    {
		protected string fHostName;  

        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_createTcpProtocol();

        [DllImport("mbusmaster.net.dll", CharSet = CharSet.Unicode)]
		private static extern int mbusMaster_openTcpProtocol(IntPtr mbusHdl, string hostName);

		public string hostName
		{
			get
			{
				return(this.fHostName);
			}

			set
			{
				this.fHostName = value;
			}
		}

		/* The protocol-relevant port number must be part of the concrete sub classes */
		public abstract short port { get; set; }


		public int openProtocol()
		{
			return(MbusTcpBaseMasterProtocol.mbusMaster_openTcpProtocol(this.mbusHdl, this.fHostName));
		}


		public int openProtocol(string hostName)
		{
			this.fHostName = hostName;
			return(MbusTcpBaseMasterProtocol.mbusMaster_openTcpProtocol(this.mbusHdl, this.fHostName));
		}


		[DllImport("mbusmaster.net.dll")]
		private static extern int mbusMaster_setTcpPort(IntPtr mbusHdl, short portNo);

		/// <summary>
		/// Virtual so subclasses can route port changes through their own override; here it
		/// forwards the handle and port number and returns the library's result.
		/// </summary>
		public virtual int setPort(short portNo)
		{
			return(MbusTcpBaseMasterProtocol.mbusMaster_setTcpPort(this.mbusHdl, portNo));
		}


		[DllImport("mbusmaster.net.dll")]
		private static extern short mbusMaster_getTcpPort(IntPtr mbusHdl);

		public short getPort()
		{
			return(MbusTcpBaseMasterProtocol.mbusMaster_getTcpPort(this.mbusHdl));
		}
    }


    public class MbusRtuOverTcpMasterProtocol : MbusTcpBaseMasterProtocol
    {
        public MbusRtuOverTcpMasterProtocol()
        {
            this.mbusHdl = MbusRtuOverTcpMasterProtocol.mbusMaster_createRtuOverTcpProtocol();
            this.fHostName = "127.0.0.1";
            this.setPort(1100);

            if (this.mbusHdl.Equals(IntPtr.Zero))
            {
                throw new System.OutOfMemoryException("Instanciation of protocol object failed");
            }
        }


        /* The RTU-over-TCP port is 1100 */
        public override short port
        {
            get
            {
                return (getPort());
            }

            set
            {
                setPort(value);
            }
        }


        public override int setPort(short portNo)
        {
            /* Call through to base class */
            return (base.setPort(portNo));
        }

        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_createRtuOverTcpProtocol();
    }


    public class MbusAsciiOverTcpMasterProtocol : MbusTcpBaseMasterProtocol
    {
        public MbusAsciiOverTcpMasterProtocol()
        {
            // Same construction order as the RTU-over-TCP class, with port 23 set on the new
            // native object.
            this.mbusHdl = MbusAsciiOverTcpMasterProtocol.mbusMaster_createAsciiOverTcpProtocol();
            this.fHostName = "127.0.0.1";
            this.setPort(23);

            if (this.mbusHdl.Equals(IntPtr.Zero))
            {
                throw new System.OutOfMemoryException("Instanciation of protocol object failed");
            }
        }


        /* The ASCII-over-TCP port is 23 */
        public override short port
        {
            get
            {
                return (getPort());
            }

            set
            {
                setPort(value);
            }
        }


        public override int setPort(short portNo)
        {
            /* Call through to base class */
            return (base.setPort(portNo));
        }

        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_createAsciiOverTcpProtocol();
    }


    public class MbusTcpMasterProtocol : MbusTcpBaseMasterProtocol
    {
        /* The Modbus/TCP port is 502 */
        public override short port
        {
            get
            {
                return (getPort());
            }

            set
            {
                setPort(value);
            }
        }


        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_createTcpProtocol();


        /* Provide fixed defaults in the constructor */
        public MbusTcpMasterProtocol()
        {
            // Same construction order as the other TCP classes, with port 502 set on the new
            // native object.
            this.mbusHdl = MbusTcpMasterProtocol.mbusMaster_createTcpProtocol();

            this.fHostName = "127.0.0.1";
            this.setPort(502);

            if (this.mbusHdl.Equals(IntPtr.Zero))
            {
                throw new System.OutOfMemoryException("Instanciation of protocol object failed");
            }
        }

        public override int setPort(short portNo)
        {
            /* Call through to base class */
            return(base.setPort(portNo));
        }


		/// <summary>
		/// No CharSet is given, so command is marshalled with the default ANSI conversion, unlike
		/// the Unicode imports above; the native function writes its reply into responseSz.
		/// </summary>
		[DllImport("mbusmaster.net.dll")]
		private static extern int mbusMaster_adamSendReceiveAsciiCmd(
			IntPtr mbusHdl,
			string command,
            byte[] responseSz);

		public int adamSendReceiveAsciiCmd(string command, out string response)
		{
            // Response must be less than 256 bytes
            byte[] responseSz = new byte[256];
            int retVal = MbusTcpMasterProtocol.mbusMaster_adamSendReceiveAsciiCmd(this.mbusHdl, command, responseSz);

			// Only a zero result decodes the buffer; any other value leaves response empty and is
			// passed back so the caller can inspect it.
			if (retVal == 0)
			{
                // The whole 256-byte buffer is decoded and the trailing NUL padding is trimmed, so
                // a reply of "OK" followed by zeros comes back as "OK".
                string sz = Encoding.ASCII.GetString(responseSz, 0, responseSz.Length);

                char[] charsToTrim = { '\0' };
                response = sz.TrimEnd(charsToTrim);
			}
			else
			{
				response = "";
			}

			return (retVal);
		}
    }

}
