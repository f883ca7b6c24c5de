/*
 * Turns the tables read from a DU_400 logger file into one typed model. Build reads tables back to
 * back from the stream with TELVOTRO_TableFactory until fewer than eight bytes remain, then hands
 * the collection to the constructor. The constructor walks the tables once, in collection order,
 * and files each one by its strategy value into a single property or a typed list. While doing so
 * it parses the master table's version string into MajorVersion and MinorVersion and picks which
 * analog input acts as the outlet channel. Every cast in that walk relies on the factory having
 * built the class that matches each strategy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tellano;

namespace JALVOLIO.TELVOTRO {
    public class TELVOTRO_LGR : LGR {
        /// <summary>
        /// Stays null when no table carries the Master strategy; if several do, the last one in the
        /// collection wins.
        /// </summary>
        public TELVOTRO_MasterDataTable MasterTable { get; private set; }
        public List<TELVOTRO_AnalogInputTable> AnalogInput { get; private set; }
        public List<TELVOTRO_DigitalOutputTable> DigitalOutput { get; private set; }
        public List<TELVOTRO_DigitalAlarmTable> DigitalAlarm { get; private set; }
        public List<TELVOTRO_ScratchpadTable> Scratchpad { get; private set; }
        public List<TELVOTRO_ModemControlTable> ModemControl { get; private set; }
        public List<TELVOTRO_DataTransferTable> DataTransfer { get; private set; }
        public TELVOTRO_ControlAndProfileTable ControlAndProfile { get; private set; }
        public TELVOTRO_DisplayTable DisplayTable { get; private set; }

        /// <summary>
        /// Set to the Analog3 table when one exists, otherwise to the second analog input in
        /// collection order, and left null when there is no Analog3 table and at most one analog
        /// input.
        /// </summary>
        public TELVOTRO_AnalogInputTable OutletChannel { get; private set; }

        public TELVOTRO_LGR(LGRFile lgr) : this(lgr.Header, lgr.Tables) { }

        internal TELVOTRO_LGR(LGRHeader header, TableCollection tables) {
            // The device type is fixed here and is not taken from the header.
            DeviceType = Device.DU_400;
            this.Protocol = header.LoggerProtocol;
            this.Header = header;
            Tables = tables;
            MasterTable = null;
            AnalogInput = new List<TELVOTRO_AnalogInputTable>();
            DigitalOutput = new List<TELVOTRO_DigitalOutputTable>();
            DigitalAlarm = new List<TELVOTRO_DigitalAlarmTable>();
            Scratchpad = new List<TELVOTRO_ScratchpadTable>();
            ModemControl = new List<TELVOTRO_ModemControlTable>();
            DataTransfer = new List<TELVOTRO_DataTransferTable>();
            bool outletExists = false;
            // Order matters: list entries keep collection order, and for the single-table
            // properties a later table of the same strategy overwrites an earlier one.
            foreach(var table in Tables) {
                if(table.Header.TableStrategyTELVOTRO == TELVOTRO.Types.TELVOTRO_TableStrategy.Master) {
                    // The cast holds for tables from TELVOTRO_TableFactory, which maps the Master
                    // strategy to this class; any other object here would throw
                    // InvalidCastException.
                    MasterTable = (TELVOTRO_MasterDataTable)table;
                    try {
                        // Version has the form major.minor with the minor part padded to two
                        // digits, so "3.07" gives MajorVersion 3 and MinorVersion 7; a parse
                        // failure is swallowed and leaves both values as they were.
                        var versions = MasterTable.Version.Split('.');
                        MajorVersion = Convert.ToInt32(versions[0]);
                        if(versions.Length > 1) MinorVersion = Convert.ToInt32(versions[1]);
                    } catch { }
                } else if(table.Header.TableStrategyTELVOTRO >= TELVOTRO.Types.TELVOTRO_TableStrategy.Analog1 &&
                    table.Header.TableStrategyTELVOTRO <= TELVOTRO.Types.TELVOTRO_TableStrategy.Analog8) {
                    var analogInput = (TELVOTRO_AnalogInputTable)table;
                    // Only Analog3 is flagged as the outlet; if more than one such table appears,
                    // OutletChannel ends on the last.
                    if(analogInput.Header.TableStrategyTELVOTRO == TELVOTRO.Types.TELVOTRO_TableStrategy.Analog3) {
                        outletExists = true;
                        analogInput.SetIsOutlet(true);
                        OutletChannel = analogInput;
                    }
                    AnalogInput.Add(analogInput);
                } else if(table.Header.TableStrategyTELVOTRO >= TELVOTRO.Types.TELVOTRO_TableStrategy.DigitalOut1 &&
                     table.Header.TableStrategyTELVOTRO <= TELVOTRO.Types.TELVOTRO_TableStrategy.DigitalOut8) {
                    DigitalOutput.Add((TELVOTRO_DigitalOutputTable)table);
                } else if(table.Header.TableStrategyTELVOTRO >= TELVOTRO.Types.TELVOTRO_TableStrategy.DigitalAlarm1 &&
                    table.Header.TableStrategyTELVOTRO <= TELVOTRO.Types.TELVOTRO_TableStrategy.DigitalAlarm8) {
                    DigitalAlarm.Add((TELVOTRO_DigitalAlarmTable)table);
                } else if(table.Header.TableStrategyTELVOTRO >= TELVOTRO.Types.TELVOTRO_TableStrategy.Scratchpad1 &&
                    table.Header.TableStrategyTELVOTRO <= TELVOTRO.Types.TELVOTRO_TableStrategy.Scratchpad8) {
                    Scratchpad.Add((TELVOTRO_ScratchpadTable)table);
                } else if(table.Header.TableStrategyTELVOTRO >= TELVOTRO.Types.TELVOTRO_TableStrategy.ModemControl1 &&
                    table.Header.TableStrategyTELVOTRO <= TELVOTRO.Types.TELVOTRO_TableStrategy.ModemControl8) {
                    ModemControl.Add((TELVOTRO_ModemControlTable)table);
                } else if(table.Header.TableStrategyTELVOTRO >= TELVOTRO.Types.TELVOTRO_TableStrategy.DataTransfer1 &&
                    table.Header.TableStrategyTELVOTRO <= TELVOTRO.Types.TELVOTRO_TableStrategy.DataTransfer8) {
                    DataTransfer.Add((TELVOTRO_DataTransferTable)table);
                } else if(table.Header.TableStrategyTELVOTRO == TELVOTRO.Types.TELVOTRO_TableStrategy.ControlAndProfile) {
                    ControlAndProfile = (TELVOTRO_ControlAndProfileTable)table;
                } else if(table.Header.TableStrategyTELVOTRO == TELVOTRO.Types.TELVOTRO_TableStrategy.Display) {
                    DisplayTable = (TELVOTRO_DisplayTable)table;
                }
            }

            // Runs after the walk because the fallback needs the full analog list; with one analog
            // input or none, OutletChannel stays unset.
            if(!outletExists && AnalogInput.Count > 1) {
                //Use the second analog if no outlet analog exists.
                OutletChannel = AnalogInput[1];
            }
        }

        internal static LGR Build(LGRHeader header, Stream stream) {
            var tables = new TableCollection();
            // The reader is never disposed, so the caller's stream is not closed here.
            BinaryReader reader = new BinaryReader(stream);
            var factory = new TELVOTRO_TableFactory();
            // The test keeps looping while at least eight bytes remain from the current position,
            // so a trailing fragment of seven bytes or fewer is ignored.
            while(stream.Position + 7 < stream.Length) {
                // CreateTable can return null for a short table, which the collection drops.
                tables.Add(factory.CreateTable(reader));
            }
            // The header is passed through unchanged; only the tables come from the stream.
            return new TELVOTRO_LGR(header, tables);
        }
    }
}
