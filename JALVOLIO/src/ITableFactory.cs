/*
 * Builds a table object from either a binary stream or a byte array.
 */
using System.IO;
using JALVOLIO.Cello6.Types;
using JALVOLIO.GPS.Types;
using JALVOLIO.TELVOTRO.Types;

namespace JALVOLIO {
	internal interface ITableFactory {
		TableBase CreateTable(BinaryReader reader);
		TableBase CreateTable(byte[] tableBytes);
	}
}
