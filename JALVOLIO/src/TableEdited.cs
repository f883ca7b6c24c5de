/*
 * Bit flags for a table's pending actions, where Tx shares the WriteToDisk bit.
 */
namespace JALVOLIO {
	public enum TableEdited {
		WriteToLogger = 0x01, WriteToDisk = 0x02,
		WriteMeasurandToDat = 0x04, ReadFromLogger = 0x8, WriteReadonlyRegisters = 0x010,
		Tx = WriteToDisk, Rx = 0x20, TxStrategyOrB427 = 0x40, TxCfgOrLgrOnB755 = 0x80
	}
}
