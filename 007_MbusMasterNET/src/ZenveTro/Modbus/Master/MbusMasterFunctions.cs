/*
 * Wraps a native Modbus master library behind managed methods that read and write coils, discrete
 * inputs, registers, 32-bit integers, floats and Mod10000 values on a slave device. Every public
 * method forwards to a native entry point, passing the shared protocol handle held in mbusHdl as
 * its first argument, and returns the native integer result unchanged. Bit-oriented calls go
 * through an int buffer, one element per bit, and convert to or from bool arrays around the native
 * call. Register methods that take an Array pick the native routine from the array's exact runtime
 * type. Integer byte order and float word order are cached in two flags and pushed to the native
 * side whenever the matching property is set.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenveTro.Modbus.Master
{
    public abstract class MbusMasterFunctions
    {
        /// <summary>
        /// Cached copy of the last value given to bigEndianInts; the getter returns this instead of
        /// asking the native side, so the per-slave configureBigEndianInts(int) and
        /// configureLittleEndianInts(int) calls do not change it.
        /// </summary>
        private bool fSwapInts;
        /// <summary>
        /// Cached copy of the last value given to swappedFloats, read back by its getter; the
        /// per-slave float configuration calls leave it untouched.
        /// </summary>
        private bool fSwapFloats;
        /// <summary>
        /// Native protocol handle passed to every native call in this class; the class itself only
        /// reads it, and the finalizer destroys it when it is non-zero.
        /// </summary>
        protected IntPtr mbusHdl;

        /// <summary>
        /// Pushes defaults through the properties rather than the fields, so each assignment
        /// becomes a native call using whatever mbusHdl holds at that moment: a 1000 timeout, no
        /// retries, no poll delay, IEEE floats and little-endian ints; the last two also set the
        /// cached flags.
        /// </summary>
        protected MbusMasterFunctions()
        {
            // setup sensible defaults
            timeout = 1000;
            retryCnt = 0;
            pollDelay = 0;
            swappedFloats = false;
            bigEndianInts = false;
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected and releases the native
        /// protocol only if a handle was ever assigned; closeProtocol does not zero mbusHdl, so a
        /// closed object still reaches destroyProtocol here.
        /// </summary>
        ~MbusMasterFunctions()
        {
            if (!mbusHdl.Equals(IntPtr.Zero))
            {
                mbusMaster_destroyProtocol(mbusHdl);
            }
        }

        /// <summary>
        /// No value is cached: every get asks the native side and every set forwards immediately,
        /// and the setter discards the int that setTimeout returns.
        /// </summary>
        public int timeout
        {
            get { return getTimeout(); }
            set { setTimeout(value); }
        }

        /// <summary>
        /// Reads and writes go straight to the native poll delay, with no managed copy; the setter
        /// drops the native result.
        /// </summary>
        public int pollDelay
        {
            get { return getPollDelay(); }
            set { setPollDelay(value); }
        }

        /// <summary>
        /// Backed only by the native retry count; the setter ignores the native return value.
        /// </summary>
        public int retryCnt
        {
            get { return getRetryCnt(); }
            set { setRetryCnt(value); }
        }

        /// <summary>
        /// The setter stores the flag first and then applies the matching global native byte order,
        /// so true selects big-endian and false selects little-endian for every slave not
        /// configured separately.
        /// </summary>
        public bool bigEndianInts
        {
            get { return fSwapInts; }

            set
            {
                fSwapInts = value;

                if (value)
                {
                    configureBigEndianInts();
                }
                else
                {
                    configureLittleEndianInts();
                }
            }
        }

        /// <summary>
        /// Storing true switches the native side to swapped float word order, false back to IEEE
        /// order; the getter reports only the cached flag.
        /// </summary>
        public bool swappedFloats
        {
            get { return fSwapFloats; }

            set
            {
                fSwapFloats = value;

                if (value)
                {
                    configureSwappedFloats();
                }
                else
                {
                    configureIeeeFloats();
                }
            }
        }

        #region Implementation

        /// <summary>
        /// Both LoadLibrary imports use the default ANSI string marshalling; they differ only in
        /// the system library that exports the function.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibraryWin32(String dllName);

        [DllImport("coredll.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibraryCE(String dllName);

        /// <summary>
        /// All imports below bind to the same native library; most return an int result code that
        /// the public wrappers hand back without interpretation.
        /// </summary>
        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_destroyProtocol(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readCoils(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_writeCoil(IntPtr mbusHdl, int slaveAddr, int bit, int bitVal);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readInputDiscretes(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_forceMultipleCoils(IntPtr mbusHdl, int slaveAddr, int startRef, int[] refArr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readMultipleRegisters(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] short[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readInputRegisters(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] short[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_writeSingleRegister(IntPtr mbusHdl, int slaveAddr, int reg, short regVal);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_writeMultipleRegisters(IntPtr mbusHdl, int slaveAddr, int startRef, short[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_maskWriteRegister(IntPtr mbusHdl, int slaveAddr, int reg, short andMask, short orMask);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readWriteRegisters(IntPtr mbusHdl, int slaveAddr,
            int readRef, [In, Out] short[] readArr, int readCnt, int writeRef, short[] writeArr, int writeCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readMultipleLongInts(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readInputLongInts(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_writeMultipleLongInts(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readMultipleFloats(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] float[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readInputFloats(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] float[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_writeMultipleFloats(IntPtr mbusHdl, int slaveAddr, int startRef, float[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readMultipleMod10000(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readInputMod10000(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_writeMultipleMod10000(IntPtr mbusHdl, int slaveAddr, int startRef, [In, Out] int[] refArrPtr, int refCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_readExceptionStatus(IntPtr mbusHdl, int slaveAddr, out byte statusByte);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_returnQueryData(IntPtr mbusHdl, int slaveAddr, byte[] queryArr, byte[] echoArr, int len);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_restartCommunicationsOption(IntPtr mbusHdl, int slaveAddr, int clearEventLog);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_customFunction(IntPtr mbusHdl, int slaveAddr, int functionCode, byte[] requestData, int requestLen, byte[] responseData, out int responseLen);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_setTimeout(IntPtr mbusHdl, int timeOut);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_getTimeout(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_setPollDelay(IntPtr mbusHdl, int pollDelay);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_getPollDelay(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_setRetryCnt(IntPtr mbusHdl, int retryCnt);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_getRetryCnt(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_getTotalCounter(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_resetTotalCounter(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_getSuccessCounter(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_resetSuccessCounter(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureBigEndianInts(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureLittleEndianInts(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureIeeeFloats(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureSwappedFloats(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureStandard32BitMode(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureEnron32BitMode(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureCountFromOne(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_configureCountFromZero(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveBigEndianInts(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveLittleEndianInts(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveIeeeFloats(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveSwappedFloats(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveStandard32BitMode(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveEnron32BitMode(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveCountFromOne(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_configSlaveCountFromZero(IntPtr mbusHdl, int slaveAddr);

        [DllImport("mbusmaster.net.dll")]
        private static extern int mbusMaster_isOpen(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern void mbusMaster_closeProtocol(IntPtr mbusHdl);

        [DllImport("mbusmaster.net.dll")]
        private static extern IntPtr mbusMaster_getPackageVersion();
        #endregion

        #region Methods

        /// <summary>
        /// Reads as many coils as bitArr holds into a temporary int buffer and converts each
        /// element: exactly 1 becomes true, any other value, such as 0 or 2, becomes false.
        /// </summary>
        public int readCoils(int slaveAddr, int startRef, [In, Out] bool[] bitArr)
        {
            int i;
            int errVal;
            // The int buffer matches the bool array's length so the native call has one slot per
            // requested coil.
            int[] intArr = new int[bitArr.Length];

            i = 0;
            errVal = 0;
            // The conversion loop below runs whatever the result code, so on failure bitArr
            // receives whatever the zero-initialised buffer holds, which is all false unless the
            // native call wrote to it.
            errVal = mbusMaster_readCoils(this.mbusHdl, slaveAddr, startRef, intArr, bitArr.Length);

            for (i = 0; i < bitArr.Length; i++)
            {
                bitArr[i] = (intArr[i] == 1) ? true : false;
            }

            return errVal;
        }

        /// <summary>
        /// Like the full-array overload, but reads only numCoils coils, clamped to the array; for
        /// example, numCoils 20 with a 16-element array reads 16, while numCoils 5 fills
        /// bitArr[0..4] and leaves the rest unchanged.
        /// </summary>
        public int readCoils(int slaveAddr, int startRef, [In, Out] bool[] bitArr,
            int numCoils)
        {
            int i;
            int errVal;
            int cnt;
            int[] intArr = new int[bitArr.Length];

            i = 0;
            errVal = 0;
            cnt = 0;

            cnt = numCoils;
            // make sure we do not overrun the input array
            if (cnt > bitArr.Length)
                cnt = bitArr.Length;

            // cnt, not the buffer length, tells the native side how many coils to read, so it
            // writes at most cnt elements of intArr.
            errVal = mbusMaster_readCoils(this.mbusHdl, slaveAddr, startRef, intArr, cnt);

            for (i = 0; i < cnt; i++)
            {
                bitArr[i] = (intArr[i] == 1) ? true : false;
            }

            return errVal;
        }

        /// <summary>
        /// Reads input discretes for the whole bool array through an int buffer, mapping exactly 1
        /// to true and everything else to false, exactly as readCoils does.
        /// </summary>
        public int readInputDiscretes(int slaveAddr, int startRef, [In, Out] bool[] bitArr)
        {
            int i;
            int errVal;
            int[] intArr = new int[bitArr.Length];

            i = 0;
            errVal = 0;
            errVal = mbusMaster_readInputDiscretes(mbusHdl, slaveAddr, startRef, intArr, bitArr.Length);

            for (i = 0; i < bitArr.Length; i++)
            {
                bitArr[i] = (intArr[i] == 1) ? true : false;
            }

            return errVal;

        }

        /// <summary>
        /// Reads numDiscretes inputs, capped at bitArr.Length; elements past the effective count
        /// keep their previous values because the loop stops at cnt.
        /// </summary>
        public int readInputDiscretes(int slaveAddr, int startRef, [In, Out] bool[] bitArr,
            int numDiscretes)
        {
            int i;
            int errVal;
            int cnt;
            int[] intArr = new int[bitArr.Length];

            i = 0;
            errVal = 0;
            cnt = 0;

            cnt = numDiscretes;
            // make sure we do not overrun the input array
            if (cnt > bitArr.Length)
                cnt = bitArr.Length;

            errVal = mbusMaster_readInputDiscretes(mbusHdl, slaveAddr, startRef, intArr, cnt);

            for (i = 0; i < cnt; i++)
            {
                bitArr[i] = (intArr[i] == 1) ? true : false;
            }

            return errVal;


        }

        /// <summary>
        /// Converts the bool to the 1 or 0 the native writeCoil expects and returns its result code
        /// as is.
        /// </summary>
        public int writeCoil(int slaveAddr, int bitAddr, bool bitVal)
        {
            int intBitVal = 0;

            if (bitVal)
            {
                intBitVal = 1;
            }
            else
            {
                intBitVal = 0;
            }

            return mbusMaster_writeCoil(this.mbusHdl, slaveAddr, bitAddr, intBitVal);
        }

        /// <summary>
        /// Builds an int copy of the whole bool array, true as 1 and false as 0, and forces that
        /// many coils starting at startRef.
        /// </summary>
        public int forceMultipleCoils(int slaveAddr, int startRef, bool[] bitArr)
        {
            int i;
            int[] intArr = new int[bitArr.Length];

            i = 0;
            for (i = 0; i < bitArr.Length; i++)
            {
                if (bitArr[i])
                {
                    intArr[i] = 1;
                }
                else
                {
                    intArr[i] = 0;
                }
            }

            return mbusMaster_forceMultipleCoils(this.mbusHdl, slaveAddr, startRef, intArr, bitArr.Length);
        }

        /// <summary>
        /// Sends only the first numCoils values, capped at the array length; with numCoils 3 and
        /// {true, false, true, true} the native call gets {1, 0, 1} and a count of 3.
        /// </summary>
        public int forceMultipleCoils(int slaveAddr, int startRef, bool[] bitArr, int numCoils)
        {
            int i;
            int cnt;
            // The buffer is full length, but only the first cnt entries are filled and only cnt is
            // passed to the native side.
            int[] intArr = new int[bitArr.Length];

            i = 0;
            cnt = 0;
            cnt = numCoils;
            // make sure we do not overrun the input array
            if (cnt > bitArr.Length)
                cnt = bitArr.Length;

            for (i = 0; i < cnt; i++)
            {
                if (bitArr[i])
                {
                    intArr[i] = 1;
                }
                else
                {
                    intArr[i] = 0;
                }
            }

            return mbusMaster_forceMultipleCoils(this.mbusHdl, slaveAddr, startRef, intArr, cnt);

        }

        /// <summary>
        /// Uses the whole array as the count and lets the four-argument overload choose the native
        /// routine from the element type.
        /// </summary>
        public int readMultipleRegisters(int slaveAddr, int startRef, [In, Out] Array regArr)
        {
            return readMultipleRegisters(slaveAddr, startRef, regArr, regArr.Length);
        }

        /// <summary>
        /// Checks the count against the array before looking at the element type, so an oversized
        /// numRegs throws ArgumentOutOfRangeException even for an unsupported array type.
        /// </summary>
        public int readMultipleRegisters(int slaveAddr, int startRef, [In, Out] Array regArr,
            int numRegs)
        {
            if (numRegs > regArr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // short[] and ushort[] share the 16-bit register routine; the CLR permits casting a
            // ushort[] held as Array to short[], so the same buffer is filled in place.
            if (regArr.GetType() == typeof(short[]) ||
                regArr.GetType() == typeof(ushort[]))
            {

                return mbusMaster_readMultipleRegisters(this.mbusHdl, slaveAddr, startRef,
                    (short[])regArr, numRegs);

            }
            else if (regArr.GetType() == typeof(int[]) ||
                regArr.GetType() == typeof(uint[]))
            {

                // For int[] and uint[] the read becomes a 32-bit integer read, and numRegs is
                // passed as the element count, so int[4] with numRegs 4 requests four 32-bit
                // values.
                return mbusMaster_readMultipleLongInts(this.mbusHdl, slaveAddr, startRef,
                    (int[])regArr, numRegs);

            }
            else if (regArr.GetType() == typeof(float[]))
            {

                // A float[] selects the native float read, again with numRegs counting floats, not
                // 16-bit registers.
                return mbusMaster_readMultipleFloats(this.mbusHdl, slaveAddr, startRef,
                    (float[])regArr, numRegs);
            }

            // Any other array type, such as byte[] or double[], ends here after no native call was
            // made.
            throw new ArrayTypeMismatchException();
        }

        /// <summary>
        /// Reads input registers across the full array length, dispatched by element type in the
        /// overload below.
        /// </summary>
        public int readInputRegisters(int slaveAddr, int startRef, [In, Out] Array regArr)
        {
            return readInputRegisters(slaveAddr, startRef, regArr, regArr.Length);
        }

        /// <summary>
        /// Same validation and type dispatch as readMultipleRegisters, but each branch calls the
        /// input-register variant of the native routine.
        /// </summary>
        public int readInputRegisters(int slaveAddr, int startRef, [In, Out] Array regArr,
            int numRegs)
        {
            if (numRegs > regArr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (regArr.GetType() == typeof(short[]) ||
                regArr.GetType() == typeof(ushort[]))
            {

                return mbusMaster_readInputRegisters(this.mbusHdl, slaveAddr, startRef,
                    (short[])regArr, numRegs);

            }
            else if (regArr.GetType() == typeof(int[]) ||
                regArr.GetType() == typeof(uint[]))
            {

                return mbusMaster_readInputLongInts(this.mbusHdl, slaveAddr, startRef,
                    (int[])regArr, numRegs);

            }
            else if (regArr.GetType() == typeof(float[]))
            {

                return mbusMaster_readInputFloats(this.mbusHdl, slaveAddr, startRef,
                    (float[])regArr, numRegs);
            }

            throw new ArrayTypeMismatchException();
        }

        /// <summary>
        /// Passes the signed 16-bit value straight to the native single-register write.
        /// </summary>
        public int writeSingleRegister(int slaveAddr, int regAddr, short regVal)
        {
            return mbusMaster_writeSingleRegister(this.mbusHdl, slaveAddr, regAddr, regVal);
        }

        public int writeSingleRegister(int slaveAddr, int regAddr, ushort regVal)
        {
            // The cast keeps the 16 bits and only changes how they are read: in the default
            // unchecked context 65535 becomes -1 and 40000 becomes -25536, so the slave receives
            // the same bit pattern.
            return mbusMaster_writeSingleRegister(this.mbusHdl, slaveAddr, regAddr, (short)regVal);
        }

        /// <summary>
        /// Writes the whole array, leaving the choice of 16-bit, 32-bit integer or float write to
        /// the overload below.
        /// </summary>
        public int writeMultipleRegisters(int slaveAddr, int startRef, Array regArr)
        {
            return writeMultipleRegisters(slaveAddr, startRef, regArr, regArr.Length);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when numRegs exceeds the array, then selects the
        /// native write from the exact array type; unsupported types throw
        /// ArrayTypeMismatchException.
        /// </summary>
        public int writeMultipleRegisters(int slaveAddr, int startRef, Array regArr,
            int numRegs)
        {
            if (numRegs > regArr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }


            if (regArr.GetType() == typeof(short[]) ||
                regArr.GetType() == typeof(ushort[]))
            {

                return mbusMaster_writeMultipleRegisters(mbusHdl, slaveAddr, startRef,
                    (short[])regArr, numRegs);

            }
            else if (regArr.GetType() == typeof(int[]) ||
                regArr.GetType() == typeof(uint[]))
            {

                return mbusMaster_writeMultipleLongInts(mbusHdl, slaveAddr, startRef,
                    (int[])regArr, numRegs);

            }
            else if (regArr.GetType() == typeof(float[]))
            {

                return mbusMaster_writeMultipleFloats(mbusHdl, slaveAddr, startRef,
                    (float[])regArr, numRegs);
            }

            throw new ArrayTypeMismatchException();
        }

        /// <summary>
        /// Forwards both masks unchanged to the native mask-write routine; how they are combined
        /// with the register's current content is decided there.
        /// </summary>
        public int maskWriteRegister(int slaveAddr, int regAddr, short andMask, short orMask)
        {
            return mbusMaster_maskWriteRegister(this.mbusHdl, slaveAddr, regAddr,
                andMask, orMask);
        }

        /// <summary>
        /// Uses the full length of each array as its count, so a 4-element readArr and a 2-element
        /// writeArr read four registers and write two.
        /// </summary>
        public int readWriteRegisters(int slaveAddr, int readRef,
            [In, Out] short[] readArr, int writeRef, short[] writeArr)
        {
            return mbusMaster_readWriteRegisters(this.mbusHdl, slaveAddr,
                readRef, readArr, readArr.Length, writeRef, writeArr, writeArr.Length);
        }

        /// <summary>
        /// Each count is validated against its own array before anything is sent; either one too
        /// large throws ArgumentOutOfRangeException and no native call happens.
        /// </summary>
        public int readWriteRegisters(int slaveAddr, int readRef,
            [In, Out] short[] readArr, int readCnt, int writeRef, short[] writeArr,
            int writeCnt)
        {
            if (readCnt > readArr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (writeCnt > writeArr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            return mbusMaster_readWriteRegisters(this.mbusHdl, slaveAddr,
                readRef, readArr, readCnt,
                writeRef, writeArr, writeCnt);
        }

        /// <summary>
        /// Reads one 32-bit value per element of int32Arr.
        /// </summary>
        public int readMultipleLongInts(int slaveAddr, int startRef, [In, Out] int[] int32Arr)
        {
            return mbusMaster_readMultipleLongInts(this.mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.Length);
        }

        /// <summary>
        /// Unlike the Array-based register methods, an oversized count is silently clamped instead
        /// of throwing: numRegs 12 with an 8-element array reads 8 values.
        /// </summary>
        public int readMultipleLongInts(int slaveAddr, int startRef, [In, Out] int[] int32Arr,
            int numRegs)
        {
            if (numRegs > int32Arr.Length)
                return mbusMaster_readMultipleLongInts(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    int32Arr.Length);
            else
                return mbusMaster_readMultipleLongInts(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    numRegs);
        }

        /// <summary>
        /// Reads one 32-bit input value per array element.
        /// </summary>
        public int readInputLongInts(int slaveAddr, int startRef, [In, Out] int[] int32Arr)
        {
            return mbusMaster_readInputLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.Length);
        }

        /// <summary>
        /// Clamps numRegs to the array length rather than throwing, then reads that many 32-bit
        /// input values.
        /// </summary>
        public int readInputLongInts(int slaveAddr, int startRef, [In, Out] int[] int32Arr,
            int numRegs)
        {
            if (numRegs > int32Arr.Length)
                return mbusMaster_readInputLongInts(mbusHdl, slaveAddr, startRef, int32Arr,
                    int32Arr.Length);
            else
                return mbusMaster_readInputLongInts(mbusHdl, slaveAddr, startRef, int32Arr,
                    numRegs);
        }

        /// <summary>
        /// Sends every element of int32Arr as a 32-bit value.
        /// </summary>
        public int writeMultipleLongInts(int slaveAddr, int startRef, int[] int32Arr)
        {
            return mbusMaster_writeMultipleLongInts(this.mbusHdl, slaveAddr, startRef, int32Arr,
                int32Arr.Length);
        }

        /// <summary>
        /// Writes min(numRegs, length) values; numRegs 3 with a 10-element array writes only the
        /// first three.
        /// </summary>
        public int writeMultipleLongInts(int slaveAddr, int startRef, int[] int32Arr,
            int numRegs)
        {
            if (numRegs > int32Arr.Length)
                return mbusMaster_writeMultipleLongInts(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    int32Arr.Length);
            else
                return mbusMaster_writeMultipleLongInts(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    numRegs);
        }

        /// <summary>
        /// Reads one float per array element.
        /// </summary>
        public int readMultipleFloats(int slaveAddr, int startRef, [In, Out] float[] float32Arr)
        {
            return mbusMaster_readMultipleFloats(this.mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.Length);
        }

        /// <summary>
        /// An oversized numRegs falls back to the array length, so the native side never gets asked
        /// for more floats than the buffer holds.
        /// </summary>
        public int readMultipleFloats(int slaveAddr, int startRef, [In, Out] float[] float32Arr,
            int numRegs)
        {
            if (numRegs > float32Arr.Length)
                return mbusMaster_readMultipleFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                    float32Arr.Length);
            else
                return mbusMaster_readMultipleFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                    numRegs);
        }

        /// <summary>
        /// Fills the whole float array from the slave's input area.
        /// </summary>
        public int readInputFloats(int slaveAddr, int startRef, [In, Out] float[] float32Arr)
        {
            return mbusMaster_readInputFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                float32Arr.Length);
        }

        /// <summary>
        /// Reads min(numRegs, length) floats from input registers.
        /// </summary>
        public int readInputFloats(int slaveAddr, int startRef, [In, Out] float[] float32Arr,
            int numRegs)
        {
            if (numRegs > float32Arr.Length)
                return mbusMaster_readInputFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                    float32Arr.Length);
            else
                return mbusMaster_readInputFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                    numRegs);
        }

        /// <summary>
        /// Writes every element of float32Arr.
        /// </summary>
        public int writeMultipleFloats(int slaveAddr, int startRef, float[] float32Arr)
        {
            return mbusMaster_writeMultipleFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                float32Arr.Length);
        }

        /// <summary>
        /// Writes the first numRegs floats, capped at the array length instead of throwing.
        /// </summary>
        public int writeMultipleFloats(int slaveAddr, int startRef, float[] float32Arr,
            int numRegs)
        {
            if (numRegs > float32Arr.Length)
                return mbusMaster_writeMultipleFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                    float32Arr.Length);
            else
                return mbusMaster_writeMultipleFloats(this.mbusHdl, slaveAddr, startRef, float32Arr,
                    numRegs);
        }

        /// <summary>
        /// Reads one Mod10000 value per element of int32Arr; the conversion to int happens on the
        /// native side.
        /// </summary>
        public int readMultipleMod10000(int slaveAddr, int startRef, [In, Out] int[] int32Arr)
        {
            return mbusMaster_readMultipleMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.Length);
        }

        /// <summary>
        /// Clamps numRegs to the array length, then reads that many Mod10000 values.
        /// </summary>
        public int readMultipleMod10000(int slaveAddr, int startRef, [In, Out] int[] int32Arr,
            int numRegs)
        {
            if (numRegs > int32Arr.Length)
                return mbusMaster_readMultipleMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    int32Arr.Length);
            else
                return mbusMaster_readMultipleMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    numRegs);
        }

        /// <summary>
        /// Reads Mod10000 input values for the full array length.
        /// </summary>
        public int readInputMod10000(int slaveAddr, int startRef, [In, Out] int[] int32Arr)
        {
            return mbusMaster_readInputMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.Length);
        }

        /// <summary>
        /// Reads min(numRegs, length) Mod10000 input values.
        /// </summary>
        public int readInputMod10000(int slaveAddr, int startRef, [In, Out] int[] int32Arr,
            int numRegs)
        {
            if (numRegs > int32Arr.Length)
                return mbusMaster_readInputMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    int32Arr.Length);
            else
                return mbusMaster_readInputMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    numRegs);
        }

        /// <summary>
        /// Writes every element of int32Arr in Mod10000 form.
        /// </summary>
        public int writeMultipleMod10000(int slaveAddr, int startRef, int[] int32Arr)
        {
            return mbusMaster_writeMultipleMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                int32Arr.Length);
        }

        /// <summary>
        /// Writes the first numRegs values in Mod10000 form, with any excess count trimmed to the
        /// array length.
        /// </summary>
        public int writeMultipleMod10000(int slaveAddr, int startRef, int[] int32Arr,
            int numRegs)
        {
            if (numRegs > int32Arr.Length)
                return mbusMaster_writeMultipleMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    int32Arr.Length);
            else
                return mbusMaster_writeMultipleMod10000(this.mbusHdl, slaveAddr, startRef, int32Arr,
                    numRegs);
        }

        /// <summary>
        /// The status byte comes back through the out parameter; the int result is the native
        /// result code.
        /// </summary>
        public int readExceptionStatus(int slaveAddr, out byte statusByte)
        {
            return mbusMaster_readExceptionStatus(this.mbusHdl, slaveAddr, out statusByte);
        }

        /// <summary>
        /// Sends queryArr to the slave and collects the echo into a fresh array of the same length,
        /// which the caller gets back only when the result allows it.
        /// </summary>
        public int returnQueryData(int slaveAddr, byte[] queryArr, out byte[] echoArr)
        {
            // Allocated before the call because the native side writes the echo into a
            // caller-supplied buffer of queryArr.Length bytes.
            echoArr = new byte[queryArr.Length];

            int returnVal = mbusMaster_returnQueryData(this.mbusHdl, slaveAddr,
                queryArr, echoArr, queryArr.Length);


            // only use echoed data if no errors
            switch (returnVal)
            {
                // Result codes 0 and 131 keep the echoed buffer as filled by the native side.
                case 0:
                case 131:
                    break;
                // Every other result hands back an empty array, so callers can test echoArr.Length
                // instead of trusting partially filled data.
                default:
                    echoArr = new byte[0];
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// clearEventLog is passed through as an int unchanged; the result code comes straight from
        /// the native side.
        /// </summary>
        public int restartCommunicationsOption(int slaveAddr, int clearEventLog)
        {
            return mbusMaster_restartCommunicationsOption(this.mbusHdl, slaveAddr,
                clearEventLog);
        }

        /// <summary>
        /// Sends an arbitrary function code with requestData and receives the reply into the
        /// caller's responseData buffer, whose length is the most the caller expects.
        /// </summary>
        public int customFunction(int slaveAddr, int functionCode,
            byte[] requestData, ref byte[] responseData)
        {
            // This starting value is replaced by the out parameter of the native call, which
            // reports how many response bytes were actually written.
            int resLen = responseData.Length;
            byte[] data;

            int result = mbusMaster_customFunction(this.mbusHdl, slaveAddr, functionCode,
                requestData, requestData.Length, responseData, out resLen);

            // When the reported length differs, the caller's reference is replaced by a trimmed
            // copy; for example, a 256-byte buffer with 10 returned bytes becomes a new 10-byte
            // array holding those bytes.
            if (resLen != responseData.Length)
            {
                data = new byte[resLen];
                Array.Copy(responseData, data, resLen);
                responseData = data;
            }

            return result;
        }

        /// <summary>
        /// Returns the native result code; the timeout property setter calls this and discards that
        /// code.
        /// </summary>
        public int setTimeout(int timeOut)
        {
            return mbusMaster_setTimeout(this.mbusHdl, timeOut);
        }

        public int getTimeout()
        {
            return mbusMaster_getTimeout(this.mbusHdl);
        }

        public int setPollDelay(int pollDelay)
        {
            return mbusMaster_setPollDelay(this.mbusHdl, pollDelay);
        }

        public int getPollDelay()
        {
            return mbusMaster_getPollDelay(this.mbusHdl);
        }

        public int setRetryCnt(int retryCnt)
        {
            return mbusMaster_setRetryCnt(this.mbusHdl, retryCnt);
        }

        public int getRetryCnt()
        {
            return mbusMaster_getRetryCnt(this.mbusHdl);
        }

        /// <summary>
        /// Counter values are kept by the native side per handle; these wrappers add no caching or
        /// arithmetic.
        /// </summary>
        public int getTotalCounter()
        {
            return mbusMaster_getTotalCounter(this.mbusHdl);
        }

        public void resetTotalCounter()
        {
            mbusMaster_resetTotalCounter(this.mbusHdl);
        }

        public int getSuccessCounter()
        {
            return mbusMaster_getSuccessCounter(this.mbusHdl);
        }

        public void resetSuccessCounter()
        {
            mbusMaster_resetSuccessCounter(this.mbusHdl);
        }

        /// <summary>
        /// The global 32-bit mode and counting configuration calls apply to the handle as a whole;
        /// the int overloads further down target a single slave.
        /// </summary>
        public void configureStandard32BitMode()
        {
            mbusMaster_configureStandard32BitMode(this.mbusHdl);
        }

        public void configureEnron32BitMode()
        {
            mbusMaster_configureEnron32BitMode(this.mbusHdl);
        }

        public void configureCountFromOne()
        {
            mbusMaster_configureCountFromOne(this.mbusHdl);
        }

        public void configureCountFromZero()
        {
            mbusMaster_configureCountFromZero(this.mbusHdl);
        }

        /// <summary>
        /// Calling this directly changes the native byte order without updating fSwapInts, so
        /// bigEndianInts may then report a stale value.
        /// </summary>
        public void configureBigEndianInts()
        {
            mbusMaster_configureBigEndianInts(this.mbusHdl);
        }

        /// <summary>
        /// Calling this directly bypasses swappedFloats, so that property's getter keeps returning
        /// the old flag.
        /// </summary>
        public void configureSwappedFloats()
        {
            mbusMaster_configureSwappedFloats(this.mbusHdl);
        }

        public void configureLittleEndianInts()
        {
            mbusMaster_configureLittleEndianInts(this.mbusHdl);
        }

        public void configureIeeeFloats()
        {
            mbusMaster_configureIeeeFloats(this.mbusHdl);
        }

        /// <summary>
        /// The per-slave overloads below each discard the native int result and return nothing, so
        /// a rejected slave address goes unreported.
        /// </summary>
        public void configureStandard32BitMode(int slaveAddr)
        {
            mbusMaster_configSlaveStandard32BitMode(this.mbusHdl, slaveAddr);
        }

        public void configureEnron32BitMode(int slaveAddr)
        {
            mbusMaster_configSlaveEnron32BitMode(this.mbusHdl, slaveAddr);
        }

        public void configureCountFromOne(int slaveAddr)
        {
            mbusMaster_configSlaveCountFromOne(this.mbusHdl, slaveAddr);
        }

        public void configureCountFromZero(int slaveAddr)
        {
            mbusMaster_configSlaveCountFromZero(this.mbusHdl, slaveAddr);
        }

        public void configureBigEndianInts(int slaveAddr)
        {
            mbusMaster_configSlaveBigEndianInts(this.mbusHdl, slaveAddr);
        }

        public void configureSwappedFloats(int slaveAddr)
        {
            mbusMaster_configSlaveSwappedFloats(this.mbusHdl, slaveAddr);
        }

        public void configureLittleEndianInts(int slaveAddr)
        {
            mbusMaster_configSlaveLittleEndianInts(this.mbusHdl, slaveAddr);
        }

        public void configureIeeeFloats(int slaveAddr)
        {
            mbusMaster_configSlaveIeeeFloats(this.mbusHdl, slaveAddr);
        }

        /// <summary>
        /// True only when the native call returns exactly 1; any other value, including negative
        /// codes, reads as closed.
        /// </summary>
        public bool isOpen()
        {
            return mbusMaster_isOpen(this.mbusHdl) == 1;
        }

        /// <summary>
        /// Closes the native protocol but leaves mbusHdl set, so the handle can still be passed to
        /// later calls and to the finalizer.
        /// </summary>
        public void closeProtocol()
        {
            mbusMaster_closeProtocol(this.mbusHdl);
        }

        /// <summary>
        /// Static because it needs no handle; the native side returns a pointer to a UTF-16 string
        /// that is copied into a managed string.
        /// </summary>
        public static string getPackageVersion()
        {
            IntPtr manPtr = mbusMaster_getPackageVersion();
            return Marshal.PtrToStringUni(manPtr);

        }

        #endregion
    }

}
