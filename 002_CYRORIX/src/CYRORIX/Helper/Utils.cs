/*
 * Builds display records for meter parameters and moves register data between the application and
 * one or two Modbus slave ids through blocking wrappers around the asynchronous meter stream.
 * InitModbusGroups fills mReadMessageQ and records its DeQueue messages in mReadOnce, so
 * ResetModbusGroups can put them back later. UpdateLiveAndParamsData flushes queued writes, reads
 * every queued group for each slave id, then flushes writes again. Decoded values are copied into
 * the records' ValueList on the UI dispatcher. The static CanRead flag gates every read path, and
 * mbSignalDataReady carries the result of ReadSignal's handshake from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Messages;

using Microsoft.Win32;

using CYRORIX.modals;
using CYRORIX.ViewModels.TrendingViewModels;
using CYRORIX.ViewModel;
using InstrumentManager.Contracts.Conventions;

namespace CYRORIX.Helper
{
    /// <summary>
    /// Every member is static, so the two flags below are shared by all callers and threads.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Builds a new Hashtable on each call, so a caller that changes the returned table does
        /// not affect later calls; keys are integer codes and key -1 maps to an empty label.
        /// </summary>
        public static Hashtable getSourceStrings()
        {
            Hashtable mSourceStrings = new Hashtable()
            {
                {0, "Vel"},
                {1, "Vol"},
                {2, "Tot"},
                {3, "Length"},
                {4, "Temp"},
                {5, "Press"},
                {6, "DeltaT"},
                {7, "TransTime"},
                {8, "Signal"},
                {9, "Density"},
                {10, "ViscosityAbs"},
                {11, "%"},
                {12, "kg/hr"},
                {13, "Nm\xB3/h" },
                {14, "Nm\xB3" },
                {-1, ""}
            };
            return mSourceStrings;
        }

        /// <summary>
        /// Keys run from 0 to 14 plus -1; PopulateTreeAndGrids indexes this table with p.Unit, and
        /// the Hashtable indexer yields null for a key that is not present.
        /// </summary>
        public static Hashtable getMetricUnitStrings()
        {
            Hashtable mMetricUnitStrings = new Hashtable()
            {
                {0, "m/s"},
                {1, "m\xB3/hr"},
                {2, "m\xB3"},
                {3, "m"},
                {4, "C"},
                {5, "MPa"},
                {6, "nSecs"},
                {7, "uSecs"},
                {8, "dB"},
                {9, "Kg/m\xB3"},
                {10, "PaS"},
                {11, "%"},
                {12, "lb/hr"},
                {13, "SCuFt/h" },
                {14, "SCuFt"  },
                {-1, ""}
            };

            return mMetricUnitStrings;
        }

        /// <summary>
        /// Holds only keys 0 to 10 plus -1, so codes 11 to 14 that the other two tables carry have
        /// no entry here.
        /// </summary>
        public static Hashtable getUsCustomaryUnitStrings()
        {
            Hashtable mUsCustomaryUnitStrings = new Hashtable()
            {
                {0, "Ft/s"},
                {1, "CuFt/h"},
                {2, "CuFt"},
                {3, "In"},
                {4, "F"},
                {5, "PSIa"},
                {6, "nSecs"},
                {7, "uSecs"},
                {8, "dB"},
                {9, "Kg/M3"},
                {10, "PaS"},
                {-1, ""}
            };

            return mUsCustomaryUnitStrings;
        }

        /// <summary>
        /// For each group and parameter with a nonzero ModbusID, creates one ParameterDataRecord
        /// (writable when RW is exactly "RW") and registers it in mRegisterParamTableHash under its
        /// ModbusID. Hashtable.Add throws ArgumentException on a duplicate key, so a second call on
        /// the same manager throws unless that table was emptied first. A parameter whose RW is
        /// neither "R" nor "RW" is registered but added to no list.
        /// </summary>
        public static void PopulateTreeAndGrids(ushort slaveId, ParamManager paramManager, IList<ParameterDataRecord> LiveDataTableList, ObservableDictionary<ushort, ParameterDataRecord> LiveDataIDList, 
            IList<ParameterDataRecord> ParamDataTableList, ObservableDictionary<ushort, ParameterDataRecord> ParamDataIDList)
        {
            ParameterDataRecord rec;
            foreach (ParamManager.ParameterGroup grp in paramManager.mParamContainer.ParameterGroups)
            {
                foreach (ParamManager.Parameter p in grp.Parameters.ToList())
                {
                    if (p.ModbusID != 0)
                    {
                        int i = 1;
                        // The out variable i is reused by both TryParse calls; a non-numeric
                        // Elements gives ElementCount 1 ("4" gives 4, "" gives 1) and a
                        // non-numeric Source gives unit 0.
                        rec = new ParameterDataRecord(slaveId, paramManager, p.RW == "RW")
                        {
                            ParameterGroupName = grp.Name,
                            Name = p.Name,
                            ModbusId = p.ModbusID,
                            ElementCount = Int32.TryParse(p.Elements, out i) ? i : 1,
                            ParamOptions = (uint)p.Options,
                            Unit = (PhysicalPropertyType)(Int32.TryParse(p.Source, out i) ? i : 0)
                        };
                        paramManager.mRegisterParamTableHash.Add(p.ModbusID, rec);

                        // A parameter with Options bit value 32 set stays in the register table
                        // above but goes into neither the live lists nor the parameter lists.
                        if ((p.Options & 32) == 0)
                        {
                            if (p.RW == "R")
                            {
                                TreeViewItem item1 = new TreeViewItem();
                                item1.Header = String.Format("{0} : {1} [{2}]", p.Name, p.Value, getMetricUnitStrings()[p.Unit].ToString());
                                LiveDataTableList.Add(rec);
                                LiveDataIDList.Add(p.ModbusID, rec);

                            }
                            else if (p.RW == "RW")
                            {
                                ParamDataTableList.Add(rec);
                                ParamDataIDList.Add(p.ModbusID, rec);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When false, ReadSignal only clears its chart list and UpdateLiveAndParamsData skips the
        /// read pass, but queued writes are still sent.
        /// </summary>
        public static bool CanRead = true;
        /// <summary>
        /// Reset to false only when ReadSignal starts at register 40002, so calls with any other
        /// start register reuse the outcome of the most recent handshake.
        /// </summary>
        private static bool mbSignalDataReady = false;

        /// <summary>
        /// chartList is cleared before anything else, so it is left empty when reading is disabled
        /// or the signal is not ready. With start register 40002 the method first runs a handshake
        /// on register 40001. It then reads SIGNAL_DEFAULT_NUM_POINTS registers in chunks and plots
        /// each value as a point whose x starts at 1. With start register 42050 it also waits for
        /// bit 3 of register 40001 and can then decode the detection block into DiagDetectionData.
        /// </summary>
        internal static void ReadSignal(ushort SlaveID, IList<Point> chartList, IConcurrentMeterStream mConnection, ushort usstartReg, ParamManager.ParameterGroup DetectionDiagParamGroup, Hashtable DiagDetectionData, bool readDetectionData)
        {
            IConcurrentMeterStream connection = mConnection;
            var msg = new ModbusReadHoldingMsg();
            int result = 0, cnt = 1;

            chartList.Clear();

            if (!CanRead)
            {
                return;
            }

            if (usstartReg == 40002)
            {
                mbSignalDataReady = false;
                // value is 3 (bits 0 and 1); the write sends 3 | 4 = 7, but the polling below
                // tests only bits 0 and 1.
                ushort value = 1 << 0;
                value |= (1 << 1);
                result = WriteSingleRegistersWithNotification(connection, SlaveID, 40001, (ushort)(value | 4));
                // A failed command write skips polling and leaves mbSignalDataReady false, so no
                // signal registers are read in this call.
                if (result == 0)
                {
                    int i = 0;
                    // Poll until new data is available. Wait 100 ms between each attempt.
                    do
                    {
                        // The do-while body runs for i = 0 through 12, so this makes at most 13
                        // reads, each followed by a 100 ms sleep while the bits are still clear;
                        // if they never appear the flag stays false.
                        result = ReadMultipleRegistersWithNotification(connection, SlaveID, 40001, msg.ReadVals, 1);
                        if (result == 0)
                        {
                            if ((msg.ReadVals[0] & value) == value)
                            {
                                mbSignalDataReady = true;
                                break;
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                        else
                        {
                            // Error on reading, but go ahead, so the whole process does not crash.
                            mbSignalDataReady = true;
                            break;
                        }
                    }
                    while (i++ < 12);
                }
            }

            if (mbSignalDataReady)
            {
                // Each full chunk reads NumRegs registers and StartReg advances even when the read
                // fails; x values come from cnt, which counts only points that were read, so a
                // failed chunk shifts later points left. For example, 500 points read 125 at a
                // time would take four reads at offsets 0, 125, 250 and 375.
                msg.StartReg = usstartReg;
                msg.NumRegs = Constants.MODBUS_MAX_REGS_16BIT;
                for (int i = 0; i < ModbusType.SIGNAL_DEFAULT_NUM_POINTS / msg.NumRegs; i++)
                {
                    msg.SlaveID = SlaveID;
                    msg.NumRegs = Constants.MODBUS_MAX_REGS_16BIT;
                    result = ReadMultipleRegistersWithNotification(connection, msg.SlaveID, msg.StartReg, msg.ReadVals, msg.NumRegs);
                    if (result == 0)
                    {
                        for (int j = 0; j < msg.NumRegs; j++ )
                            chartList.Add(new Point(cnt++, msg.ReadVals[j]));
                    }
                    msg.StartReg += msg.NumRegs;
                }

                // The number of points left after the full chunks; with 500 points and 125 per
                // read this is 0 and no extra read is made.
                ushort remain = (ushort)(ModbusType.SIGNAL_DEFAULT_NUM_POINTS % msg.NumRegs);
                if (remain > 0)
                {
                    msg.StartReg += msg.NumRegs;
                    msg.NumRegs = remain;
                    result = ReadMultipleRegistersWithNotification(connection, SlaveID, msg.StartReg, msg.ReadVals, msg.NumRegs);
                    if (result == 0)
                    {
                        for (int k = 0; k < msg.NumRegs; k++)
                            chartList.Add(new Point(cnt++, msg.ReadVals[k]));
                    }
                }

                if (usstartReg == 42050)
                {
                    // Poll until bit 3 of the command register is set. If there is no response just break.
                    int k = 0;
                    do
                    {
                        result = ReadMultipleRegistersWithNotification(connection, SlaveID, 40001, msg.ReadVals, 1);
                        // Leaves the loop on a read error or once bit 3 is set; a nonzero result
                        // then also blocks the detection read below.
                        if (result != 0 || (((ushort)msg.ReadVals[0] & (1 << 3)) == (1 << 3) && result == 0))
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                    while (k++ < 12);

                    // k is not incremented when the loop breaks, so the detection block is read
                    // only when bit 3 appeared within the first 12 attempts and the caller asked
                    // for detection data.
                    if (result == 0 && k < 12 && readDetectionData)
                    {
                        msg.StartReg = 44098;     //address of register 44098.
                        msg.NumRegs = ModbusType.MB_DIAG_DETECTION_DATA_NUM_REGS;
                        msg.SlaveID = SlaveID;
                        result = ReadMultipleRegistersWithNotification(connection, msg.SlaveID, msg.StartReg, msg.ReadVals, msg.NumRegs);
                        if (result == 0)
                        {
                            // With a null table the detection registers are still read, but
                            // nothing is decoded.
                            if (DiagDetectionData != null)
                                PopulateDiagDataHashTable(DiagDetectionData, DetectionDiagParamGroup, msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert.ToUInt16 throws FormatException for a non-numeric id and OverflowException above
        /// 65535. New groups are appended to mReadMessageQ without clearing it. mReadOnce is then
        /// rebuilt from every DeQueue message in the queue, which ProcessReadMessageQueue removes
        /// once read, so ResetModbusGroups can restore them.
        /// </summary>
        public static void InitModbusGroups(ParamManager mParamManager, string strdeviceID)
        {
            ushort SlaveId = Convert.ToUInt16(strdeviceID);
            mParamManager.InitModbusMsgGroups(SlaveId);
            foreach (ModbusReadHoldingMsg rec in mParamManager.mModbusMsgGroup)
            {
                mParamManager.mReadMessageQ.Add(rec);
            }

            mParamManager.ReadFlowCellType(SlaveId);

            mParamManager.mReadOnce.Clear();
            foreach (ModbusReadHoldingMsg rec in mParamManager.mReadMessageQ)
            {
                if (rec.DeQueue == true)
                {
                    mParamManager.mReadOnce.Add(rec);
                }
            }
        }

        /// <summary>
        /// Re-adds each mReadOnce message whose (StartReg, NumRegs) pair is not already queued,
        /// then stamps the new slave id on every queued message. For example, with {100,2} queued
        /// and {100,2} and {200,4} in mReadOnce, only {200,4} is added.
        /// </summary>
        public static void ResetModbusGroups(ParamManager mParamManager, string strdeviceID)
        {
            ushort SlaveId = Convert.ToUInt16(strdeviceID);
            foreach (ModbusReadHoldingMsg msg in mParamManager.mReadOnce)
            {
                if (mParamManager.mReadMessageQ.All(x => x.StartReg != msg.StartReg || x.NumRegs != msg.NumRegs))
                {
                    msg.SlaveID = SlaveId;
                    mParamManager.mReadMessageQ.Add(msg);
                }
            }

            foreach (ModbusReadHoldingMsg rec in mParamManager.mReadMessageQ)
            {
                rec.SlaveID = SlaveId;
            }
        }

        /// <summary>
        /// Writes are flushed before the read pass and again after it, so writes queued while
        /// reading are sent in this same call. Only exceptions from the read pass are caught and
        /// printed, in which case RaiseLiveDataUpdated is skipped; a MeterException from either
        /// write pass reaches the caller.
        /// </summary>
        public static void UpdateLiveAndParamsData(ParamManager mParamManager, IConcurrentMeterStream mConnection, IList<ParameterDataRecord> liveDataTable, MainDeviceViewModel device, CancellationToken token)
        {
            IConcurrentMeterStream connection = mConnection;

            ushort[] slaveIds = GetSlaveIds(device);

            ProcessWriteMessageQueue(mParamManager, connection, device, token);

            if (CanRead)
            {
                try
                {
                    ProcessReadMessageQueue(mParamManager, connection, slaveIds, token);
                    device.RaiseLiveDataUpdated();
                }
                catch(Exception ex)
                { Console.WriteLine(ex); }
            }

            ProcessWriteMessageQueue(mParamManager, connection, device, token);
        }

        /// <summary>
        /// Iterates a snapshot ordered by StartReg, so removing entries from mReadMessageQ inside
        /// the loop does not disturb enumeration. The same message object is read once per slave id
        /// by overwriting its SlaveID. MeterReadFailedMessage is sent only when no read succeeded
        /// and at least one failed, so an empty queue sends nothing.
        /// </summary>
        private static void ProcessReadMessageQueue(ParamManager mParamManager, IConcurrentMeterStream connection, ushort[] slaveIds, CancellationToken token)
        {
            var errorCnt = 0;
            int readCount = 0;
            var queue = mParamManager.mReadMessageQ.ToList();

            foreach (var message in queue.OrderBy(x => x.StartReg))
            {
                var allSlavesRead = true;

                for (var i = 0; i < slaveIds.Length; i++)
                {
                    // A single-register read of the flow cell type register goes only to the first
                    // slave id; every other message goes to all of them.
                    if (i <=0 || message.StartReg != ModbusGroups.FlowCell.Type || message.NumRegs != 1)
                    {
                        message.SlaveID = slaveIds[i];
                        if (Read(mParamManager, message, i, connection, token))
                        {
                            readCount++;
                        }
                        else
                        {
                            errorCnt++;
                            allSlavesRead = false;
                        }
                    }
                }

                // A DeQueue message is dropped only when every read attempted for it succeeded;
                // otherwise it is retried on the next pass.
                if (allSlavesRead && message.DeQueue)
                {
                    mParamManager.mReadMessageQ.Remove(message);
                }
            }
            if (readCount == 0 && errorCnt > 0)
            {
                Messenger.Default.Send(new MeterReadFailedMessage(mParamManager));
            }
        }

        /// <summary>
        /// Passes StartReg + 1 because the read helper subtracts 1, so the stream receives StartReg
        /// itself. On failure ReadVals is zeroed and still decoded, so the records receive zeros
        /// and the method returns false. SkipCount is the number of registers per value; any
        /// DataType other than the four cases leaves it at 0, and the loop bound then throws
        /// DivideByZeroException.
        /// </summary>
        private static bool Read(ParamManager mParamManager, ModbusReadHoldingMsg msg, int slaveIndex, IConcurrentMeterStream connection, CancellationToken token)
        {
            var ok = false;
            ParamManager.Parameter p = null;
            ParameterDataRecord rec = null;
            ushort SkipCount = 0;
            int j = 0;
            var values = new List<string>();

            if (token.IsCancellationRequested)
                return false;

            var retVal = ReadMultipleRegistersWithNotification(connection, msg.SlaveID, msg.StartReg + 1, msg.ReadVals, msg.NumRegs);

            ok = (retVal == 0);
            if (!ok)
            {
                Console.WriteLine(String.Format("readMultipleRegisters returned {0}", retVal));
                for (int rc = 0; rc < msg.ReadVals.Length; rc++)
                {
                    msg.ReadVals[rc] = 0;
                }
            }
            switch (msg.DataType)
            {
                case "D":       // float
                    mParamManager.MBRegsToFloats(msg);
                    SkipCount = 2;
                    break;
                case "U16":
                    mParamManager.MBRegsToUInt16(msg);     // unsigned 16 
                    SkipCount = 1;
                    break;
                case "I16":
                    mParamManager.MBRegsToInt16(msg);      // signed 16 bit integers
                    SkipCount = 1;
                    break;
                case "U32":
                    mParamManager.MBRegsToUInt32(msg);     // unsigned 32 bit ints
                    SkipCount = 2;
                    break;
            }

            var reg = msg.StartReg;
            // mRegisterParamHash maps each register to the parameter covering it, so an array
            // parameter spans several consecutive registers; values are collected per parameter
            // and flushed when the register moves to a different parameter.
            for (int i = 0; i < msg.NumRegs / SkipCount; i++)
            {
                string tcStr = "NaN";

                var p1 = (ParamManager.Parameter)mParamManager.mRegisterParamHash[reg];

                if ((p == null) || (p != p1))
                {
                    if (rec != null)
                        UpdateParamValues(rec, values, msg, mParamManager);

                    rec = (ParameterDataRecord)mParamManager.mRegisterParamTableHash[p1.ModbusID];
                    values = new List<string>(rec.ValueList);
                    // Each slave id owns a block of ElementCount entries in the shared value list.
                    // For example, slave index 1, ElementCount 4 and a float parameter at 1000
                    // read from register 1004 give j = 4 + (1004 - 1000) / 2 = 6.
                    j = slaveIndex * rec.ElementCount;
                    if (reg > p1.ModbusID)
                    {
                        j += (reg - p1.ModbusID) / SkipCount;
                    }
                }
                switch (msg.DataType)
                {
                    case "D":       // float
                        tcStr = msg.FloatVals[i].ToString(Formatting.UiCulture);
                        break;
                    case "U16":
                        // Parameters of type "X" are shown as four hex digits, so 255 becomes
                        // "0x00FF".
                        tcStr = (p1.Type != "X") ? (msg.UInt16Vals[i].ToString()) : String.Format("0x{0:X04}", msg.UInt16Vals[i]);
                        break;
                    case "I16":
                        // I16 takes the raw short buffer, so register value 0xFFFF is shown as -1.
                        tcStr = msg.ReadVals[i].ToString();
                        break;
                    case "U32":
                        tcStr = (p1.Type != "X") ? (msg.UInt32Vals[i].ToString()) : String.Format("0x{0:X08}", msg.UInt32Vals[i]);
                        break;
                }

                // Pads with "0" up to the target slot; for example, with 2 values and j = 5,
                // entries 2 to 4 become "0" and the reading is appended at 5.
                if (j > values.Count)
                {
                    for (int n = values.Count; n < j; n++){ values.Add("0"); }
                }
                if (j >= values.Count)
                {
                    values.Add(tcStr);
                }
                else
                {
                    values[j] = tcStr;
                }
                j++;

                reg += SkipCount;
                p = p1;
            }

            // rec is still null only when the loop ran zero times, that is when NumRegs is smaller
            // than SkipCount.
            if (rec != null)
                UpdateParamValues(rec, values, msg, mParamManager);
            else
                Console.WriteLine("Unknown data");

            return ok;
        }

        /// <summary>
        /// Invoke is synchronous, so the polling thread waits until the UI thread has applied the
        /// values. IgnoreValueChangedEvent is true while the list is replaced and is reset in
        /// finally, also after the early return.
        /// </summary>
        private static void UpdateParamValues(ParameterDataRecord rec, List<string> newValues, ModbusReadHoldingMsg msg, ParamManager mParamManager)
        {
            DispatcherHelper.UIDispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                try
                {
                    lock (rec.ValueList)
                    {
                        var isFlowCellTypeRec = rec.ModbusId == ModbusGroups.FlowCell.Type;

                        // A queued write to the flow cell type register discards this read, so the
                        // stale read does not overwrite the value about to be written.
                        if (isFlowCellTypeRec &&
                             mParamManager.mWriteMessageQ.Any(x => x.StartReg == ModbusGroups.FlowCell.Type))
                        {
                            //This is probably the result of meter reading "in air" (waiting for the magic window) after
                            //we changed flow cell type to water (while waiting for the magic window), so skip this result.
                            return;
                        }

                        rec.IgnoreValueChangedEvent = true;

                        rec.ValueList.ReplaceIfDifferent(newValues);

                        if (isFlowCellTypeRec)
                        {
                            // The message, addressed with StartReg as its token, is sent only when
                            // the first register differs from the stored flow cell type, which is
                            // then updated.
                            var newValue = msg.ReadVals[0];
                            if (mParamManager.CurrentFlowcellTypeValue != newValue)
                            {
                                Messenger.Default.Send(new MeterInt16ParameterChangedMessage(msg.StartReg, msg.ReadVals), msg.StartReg);
                                mParamManager.CurrentFlowcellTypeValue = newValue;
                            }
                        }
                    }
                }
                finally
                {
                    rec.IgnoreValueChangedEvent = false;
                }
            }));
        }

        /// <summary>
        /// Holds the write queue lock for the whole pass and iterates a copy, removing each message
        /// as it goes. Cancellation returns and leaves the remaining messages queued. An unknown
        /// register removes its message and throws, so later messages wait for the next pass. Each
        /// write is followed by a read-back whose value is stored in the record.
        /// </summary>
        public static void ProcessWriteMessageQueue(ParamManager mParamManager, IConcurrentMeterStream mConnection, MainDeviceViewModel device, CancellationToken token)
        {
            ushort[] slaveIds = GetSlaveIds(device);
            IConcurrentMeterStream connection = mConnection;

            lock (mParamManager.mWriteMessageQ)
            {
                foreach (ModbusWriteHoldingMsg msg in mParamManager.mWriteMessageQ.ToList())
                {
                    if (token.IsCancellationRequested)
                        return;

                    ModbusReadHoldingMsg readMsg = new ModbusReadHoldingMsg();
                    ParamManager.Parameter p = (ParamManager.Parameter)mParamManager.mRegisterParamHash[msg.StartReg];
                    if (p == null)
                    {
                        mParamManager.mWriteMessageQ.Remove(msg);
                        throw new MeterException(String.Format("Parameter with modbus ID {0} not found. Can not write message to device.", msg.StartReg));
                    }
                    ushort modbusID = p.ModbusID;
                    ParameterDataRecord paramDataRec = (ParameterDataRecord)mParamManager.mRegisterParamTableHash[modbusID];
                    bool isSingle = (msg.DataType == "D");

                    bool isLong = ((p.Options & (int)ParamManager.ParamOptions.eModbusULong) == (int)ParamManager.ParamOptions.eModbusULong);

                    // Floats and parameters with the eModbusULong option occupy two registers;
                    // everything else is written as the one raw register in UShortVal.
                    bool isDouble = isSingle || isLong;

                    var regVals = msg.UShortVal;

                    if (isSingle)
                    {
                        regVals = mParamManager.FloatsToMBReg(msg);
                    }
                    else if (isDouble)
                    {
                        regVals = mParamManager.Int32ToMBReg(msg);
                    }

                    // SlaveIndex 1 requires a second device id; with only one id configured this
                    // indexing throws IndexOutOfRangeException.
                    var slaveId = slaveIds[msg.SlaveIndex];

                    readMsg.SlaveID = slaveId;
                    readMsg.StartReg = msg.StartReg;
                    readMsg.NumRegs = (ushort)(isDouble ? 2 : 1);

                    WriteMultipleRegistersWithNotification(connection, readMsg.SlaveID, readMsg.StartReg, regVals, readMsg.NumRegs);

                    // The commands listed in MultipleDeviceCommands are repeated to every other
                    // slave id when the second id is in use; the read-back below still goes to the
                    // target slave only.
                    if (device.DeviceInfo.SerialPortConnectionSettings.UseSecondDeviceId && MultipleDeviceCommands.Contains(readMsg.StartReg))
                    {
                        foreach (var otherId in slaveIds)
                        {
                            if (otherId != slaveId)
                            {
                                WriteMultipleRegistersWithNotification(connection, otherId, readMsg.StartReg, regVals, readMsg.NumRegs);
                            }
                        }
                    }

                    // The write helper takes StartReg as is while the read helper subtracts 1, so
                    // StartReg + 1 reads back the same register that was written.
                    var retVal = ReadMultipleRegistersWithNotification(connection, readMsg.SlaveID, readMsg.StartReg + 1, readMsg.ReadVals, readMsg.NumRegs);

                    if (retVal == 0)
                    {
                        try
                        {
                            int index;
                            string value = null;
                            if (isSingle)
                            {
                                mParamManager.MBRegsToFloats(readMsg);
                                // Converts the register offset within the parameter to an element
                                // index; a float parameter at 2000 written at 2004 gives index 2.
                                index = (msg.StartReg - paramDataRec.ModbusId)/2;
                                value = readMsg.FloatVals[0].ToString(Formatting.UiCulture);
                            }
                            else if (isDouble)
                            {
                                mParamManager.MBRegsToUInt32(readMsg);
                                index = (msg.StartReg - paramDataRec.ModbusId) / 2;
                                value = p.Type != "X" ? readMsg.UInt32Vals[0].ToString() : String.Format("0x{0:X08}", readMsg.UInt32Vals[0]);            //Hex
                            }
                            else
                            {
                                index = msg.StartReg - paramDataRec.ModbusId;
                                // Only "X", "UI" and "I" produce a value here; any other type
                                // leaves value null, and the record is not updated.
                                switch (msg.DataType)
                                {
                                    case "X":       //hex
                                        mParamManager.MBRegsToUInt16(readMsg);      
                                        value = String.Format("0x{0:X04}", readMsg.UInt16Vals[0]);
                                        break;
                                    case "UI":
                                        mParamManager.MBRegsToUInt16(readMsg);
                                        value = readMsg.UInt16Vals[0].ToString();
                                        break;
                                    case "I":
                                        mParamManager.MBRegsToInt16(readMsg);
                                        value = readMsg.ReadVals[0].ToString();
                                        break;
                                }
                            }

                            if (value != null)
                            {
                                DispatcherHelper.UIDispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                {
                                    lock (paramDataRec.ValueList)
                                    {
                                        paramDataRec.IgnoreValueChangedEvent = true;

                                        //this extends the list if index is greater then the number of elements. This should not happen, but it has been observed.
                                        //Otherwise it will crash.
                                        var offset = msg.SlaveIndex * paramDataRec.ElementCount + index;
                                        // Places the value in the target slave's block; slave
                                        // index 1, ElementCount 4 and index 2 give offset 6.
                                        while (paramDataRec.ValueList.Count <= offset)
                                        {
                                            paramDataRec.ValueList.Add("0");
                                        }

                                        paramDataRec.ValueList[offset] = value;
                                    }
                                }));
                            }
                        }
                        finally
                        {
                            // Runs after the synchronous Invoke has finished, so the flag is
                            // cleared only once the UI update is done.
                            paramDataRec.IgnoreValueChangedEvent = false;
                        }

                        if (msg.StartReg == ModbusGroups.FlowCell.Type)
                        {
                            // BeginInvoke queues the notification without waiting, so this pass
                            // continues; any exception from the send is printed rather than
                            // rethrown.
                            DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                            {
                                try
                                {
                                    Messenger.Default.Send(new MeterInt16ParameterChangedMessage(readMsg.StartReg, readMsg.ReadVals), readMsg.StartReg);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }
                            }));
                        }
                    }

                    // The message is removed whether or not the write or the read-back succeeded.
                    mParamManager.mWriteMessageQ.Remove(msg);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the dialog is cancelled. An ExtensionMask of "csv" builds
        /// the filter "csv files (*.csv)|*.csv|All files (*.*)|*.*"; FilterIndex is 1-based, so 2
        /// preselects All files.
        /// </summary>
        public static string GetFileNameAndPathFromUser(string InitialDirectory, string DefaultFileName, string ExtensionMask)
        {
            string ReturnVal = "";
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.InitialDirectory = InitialDirectory;
            saveFileDialog1.Filter = string.Format("{0} files (*.{0})|*.{0}|All files (*.*)|*.*", ExtensionMask);
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.FileName = DefaultFileName;

            if (saveFileDialog1.ShowDialog() == true)
            {
                ReturnVal = saveFileDialog1.FileName;
            }
            return ReturnVal;
        }

        /// <summary>
        /// Decodes registers in parameter order from index 0 of the message. Only read-only
        /// parameters present in DiagData by name consume registers: two for "D" and "F", one for
        /// "U", "X", "UI" and "I". Other types consume none and are left unchanged. Each decoded
        /// value is written to both the group's parameter and its DiagData copy in invariant
        /// culture.
        /// </summary>
        public static void PopulateDiagDataHashTable(Hashtable DiagData, ParamManager.ParameterGroup DiagGroup, ModbusReadHoldingMsg Message)
        {
            byte[] bit = new byte[4];
            int index = 0;
            StringBuilder builder = new StringBuilder();
            foreach (ParamManager.Parameter param in DiagGroup.Parameters)
            {
                if (param.ReadOnly())
                {
                    ParamManager.Parameter detectionParam = (ParamManager.Parameter)DiagData[param.Name];

                    if (detectionParam != null)
                    {
                        builder.AppendLine(param.Name + "\t" + param.Type);
                        switch (param.Type)
                        {
                            case "D":       // Float Type.
                            case "F":
                                // two registers, high word first, as the meter sends floats
                                float fl = ModbusMeterSerializer.ReadSingle(new[] { (ushort)Message.ReadVals[index], (ushort)Message.ReadVals[index + 1] }, 0);
                                param.Value = fl.ToString(Formatting.Invariant);
                                detectionParam.Value = param.Value;
                                index += 2;
                                break;
                            case "U":       // ushort Type.
                            case "X":
                            case "UI":
                                // On a little-endian machine BitConverter rebuilds exactly the
                                // register's 16 bits from these two bytes.
                                bit[1] = (byte)((Message.ReadVals[index] >> 8) & 0xFF);
                                bit[0] = (byte)((Message.ReadVals[index]) & 0xFF);
                                ushort uv16 = System.BitConverter.ToUInt16(bit, 0);
                                param.Value = uv16.ToString(Formatting.Invariant);
                                detectionParam.Value = param.Value;
                                index += 1;
                                break;
                            case "I":       // short Type.
                                bit[1] = (byte)((Message.ReadVals[index] >> 8) & 0xFF);
                                bit[0] = (byte)((Message.ReadVals[index]) & 0xFF);
                                // The same bits are read as signed, so 0xFFFF becomes -1.
                                short v16 = System.BitConverter.ToInt16(bit, 0);
                                param.Value = v16.ToString(Formatting.Invariant);
                                detectionParam.Value = param.Value;
                                index += 1;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every read-only parameter whose Elements is exactly 4 into DiagData under its
        /// name, as a separate Parameter object. Convert.ToUInt16 throws on a non-numeric Elements,
        /// and Hashtable.Add throws on a name already in the table, so repeated calls need an empty
        /// table.
        /// </summary>
        public static void InitDiagDataHashTable(Hashtable DiagData, ParamManager.ParameterGroup DiagGroup)
        {
            foreach (ParamManager.Parameter param in DiagGroup.Parameters)
            {
                if (param.ReadOnly() && (Convert.ToUInt16(param.Elements) == 4))
                {
                    ParamManager.Parameter p = new ParamManager.Parameter();
                    p.Array = param.Array;
                    p.DisplayFormat = param.DisplayFormat;
                    p.Elements = param.Elements;
                    p.Family = param.Family;
                    p.ID = param.ID;
                    p.Mask = param.Mask;
                    p.ModbusID = param.ModbusID;
                    p.Name = param.Name;
                    p.Source = param.Source;
                    p.Type = param.Type;
                    p.Page = param.Page;
                    p.Offset = param.Offset;
                    p.Unit = param.Unit;
                    p.Options = param.Options;
                    p.RW = param.RW;
                    // Split on a non-null string returns at least one element, so the copy keeps
                    // the first listed value; "1.5,2,3,4" gives "1.5".
                    var vals = param.Value.Split(new char[] { ',' });
                    if (vals.Length > 0)
                        p.Value = vals[0];
                    DiagData.Add(param.Name, p);
                }
            }
        }

        /// <summary>
        /// Blocks on the asynchronous read and passes offset - 1, so callers use one-based register
        /// numbers. BlockCopy copies count * 2 bytes, keeping the bits, so 65535 lands in the short
        /// buffer as -1. Returns 0 on success, or the MbusOperationException's nonzero ResultCode.
        /// Every other exception, including a buffer too small for the copy, returns -1.
        /// </summary>
        private static int ReadMultipleRegistersWithNotification(IConcurrentMeterStream connection, ushort slaveAddress, int offset, short[] buffer, int count, bool notifyAboutReading = true)
        {
            try
            {
                ushort[] ushortBuffer = new ushort[count];

                using (Task task = connection.ReadAsync(slaveAddress, offset - 1, count, ushortBuffer, 0, CancellationToken.None))
                {
                    if (notifyAboutReading)
                        Messenger.Default.Send(new MeterReadWriteEventMessage(MeterReadWriteEventMessage.OperationType.Read, task));

                    //read all the values from meter (and take the one after next MagicWindow (if applicable)
                    task.Wait();

                    System.Buffer.BlockCopy(ushortBuffer, 0, buffer, 0, count * 2);
                }

                return 0;
            }
            catch (Exception ex)
            {
                var mbusException = ex as MbusOperationException ?? (ex as AggregateException)?.InnerException as MbusOperationException;

                return (mbusException == null || mbusException.ResultCode == 0) ? -1 : mbusException.ResultCode;
            }
        }
        /// <summary>
        /// Unlike the read and single-write helpers, the offset goes to the stream unchanged. Any
        /// MbusOperationException returns its ResultCode, and any other exception returns -1.
        /// </summary>
        private static int WriteMultipleRegistersWithNotification(IConcurrentMeterStream connection, ushort slaveAddress, int offset, ushort[] buffer, int count, bool notifyAboutReading = true)
        {
            try
            {
                using (Task task = connection.WriteAsync(slaveAddress, offset, count, buffer, 0, false, CancellationToken.None))
                {
                    if (notifyAboutReading)
                        Messenger.Default.Send(new MeterReadWriteEventMessage(MeterReadWriteEventMessage.OperationType.Write, task));

                    task.Wait();
                }

                return 0;
            }
            catch (Exception ex)
            {
                var mbusException = ex as MbusOperationException ?? (ex as AggregateException)?.InnerException as MbusOperationException;

                return mbusException?.ResultCode ?? -1;
            }
        }

        /// <summary>
        /// Subtracts 1 from the offset like the read helper and sends a one-element array.
        /// </summary>
        private static int WriteSingleRegistersWithNotification(IConcurrentMeterStream connection, ushort slaveAddress, int offset, ushort value, bool notifyAboutReading = true)
        {
            try
            {
                using (Task task = connection.WriteAsync(slaveAddress, offset - 1, 1, new[] {value}, 0, false, CancellationToken.None))
                {
                    if (notifyAboutReading)
                        Messenger.Default.Send(new MeterReadWriteEventMessage(MeterReadWriteEventMessage.OperationType.Write, task));

                    task.Wait();
                }

                return 0;
            }
            catch (Exception ex)
            {
                var mbusException = ex as MbusOperationException ?? (ex as AggregateException)?.InnerException as MbusOperationException;

                return mbusException?.ResultCode ?? -1;
            }
        }

        /// <summary>
        /// Index 0 is always the primary DeviceId; a second id is added only when SecondDeviceId is
        /// greater than 0. Both read and write passes index slaves by this order.
        /// </summary>
        private static ushort[] GetSlaveIds(MainDeviceViewModel device)
        {
            if (device.DeviceInfo.SerialPortConnectionSettings.SecondDeviceId > 0)
            {
                return new ushort[]
                {
                    (ushort) device.DeviceInfo.SerialPortConnectionSettings.DeviceId,
                    (ushort) device.DeviceInfo.SerialPortConnectionSettings.SecondDeviceId.Value
                };
            }

            return new ushort[]
            {
                (ushort) device.DeviceInfo.SerialPortConnectionSettings.DeviceId
            };
        }

        /// <summary>
        /// Writes to these registers are repeated to every configured slave id when
        /// UseSecondDeviceId is set.
        /// </summary>
        private static readonly HashSet<int> MultipleDeviceCommands = new HashSet<int>
        {
            ModbusGroups.Commands.ResetOptions,
            ModbusGroups.Commands.SaveParamsToNV,
            ModbusGroups.Totals.TotalReset
        };
    }
}
