/*
 * Reads one digital output's on/off states from a packed table body. Each byte of the body holds
 * two 4-bit entries, so a body of n bytes gives 2n states. The enumerator does the decoding, and
 * DigitalOutput forwards its indexer, count and enumeration to it.
 */
using System.Collections;
using System.Collections.Generic;
namespace JALVOLIO.TELVOTRO.Types {
	public class DigitalOutputEnumerator : IEnumerator<bool> {
		int indexMask;
		TELVOTRO_DigitalOutputTable table;

		int currentIndex = -1;

		public DigitalOutputEnumerator(TELVOTRO_DigitalOutputTable table, int outputIndex) {
			// Selects bit outputIndex within each 4-bit entry, so an outputIndex of 4 or more
			// makes every state false.
			this.indexMask = 1 << outputIndex;
			this.table = table;
		}

		public bool Current {
			get { return this[currentIndex]; }
		}

		public bool this[int index] {
			get {
				// Even indexes read a byte's low nibble and odd indexes its high nibble. For
				// example, index 5 with outputIndex 1 reads byte 2, shifts right 4 and tests mask
				// 2, which is bit 5 of that byte.
				int i = index / 2;
				int s = (index % 2 == 1) ? 4 : 0;

				return ((table.TableBody[i] >> s) & 0xF & indexMask) > 0;
			}
		}

		public int Count {
			get { return table.TableBody.Length * 2; }
		}

		public void Dispose() {
		}

		object IEnumerator.Current {
			get { return this.Current; }
		}

		public bool MoveNext() {
			if ((currentIndex + 1) < (table.TableBody.Length * 2)) {
				++currentIndex;
				return true;
			} else {
				return false;
			}
		}

		public void Reset() {
			currentIndex = -1;
		}
	}

	public partial class DigitalOutput : IEnumerable<bool> {
		DigitalOutputEnumerator enumerator;

		public bool this[int index] {
			get { return enumerator[index]; }
		}

		public int Count {
			get { return enumerator.Count; }
		}

		public IEnumerator<bool> GetEnumerator() {
			// Enumeration reuses one shared enumerator and restarts it, so nested or overlapping
			// loops over the same DigitalOutput share a single position.
			enumerator.Reset();
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
	}
}
