/*
 * Exposes a byte profile as read-only doubles. Each item is scaled by the analog table's ScaleRaw
 * only when it is read, whether through the indexer or through enumeration. Enumeration uses a
 * GenericEnumerator that calls back into the indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellano.Utils;

namespace JALVOLIO.TELVOTRO.Types {
    public class ScaledProfile : IEnumerable<double> {
        private ByteArrayList<byte> profile;
        private TELVOTRO_AnalogInputTable analogTable;

        internal ScaledProfile(ByteArrayList<byte> profile, TELVOTRO_AnalogInputTable analogTable) {
            this.profile = profile;
            this.analogTable = analogTable;
            // The enumerator receives the item count as a number at construction, while the
            // indexer reads the profile on every access.
            genericEnumerator = new GenericEnumerator<double>(profile.Count);
            genericEnumerator.OnGetItem += enumerator_OnGetItem;
        }

        private double enumerator_OnGetItem(int index) {
            return this[index];
        }

        public double this[int index] {
            get { return analogTable.ScaleRaw(profile[index]); }
        }

        GenericEnumerator<double> genericEnumerator;
        public IEnumerator<double> GetEnumerator() {
            return genericEnumerator.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
