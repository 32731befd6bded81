using System;

namespace HADS.SigAcq {
    /// <summary>
    /// The IF bandwidths of the Toronado digital IF, one table per filter shape (Gaussian, flattop,
    /// custom) with one ToronadoIfBwInfo row per bandwidth. The rows are instrument data: the
    /// hardware XML fills them through the digital IF's table member (LhwoBuilder), and every
    /// ToronadoIfBwTables shares them, so a table made with new sees the rows the XML gave. No
    /// rows are assumed when the XML gives none.
    /// </summary>
    public class ToronadoIfBwTables {
        // Relative tolerance when matching a requested bandwidth to a row.
        private const double sm_BwTolerance = 1e-9;

        private static ToronadoIfBwInfo[] sm_GaussianTable = new ToronadoIfBwInfo[0];
        private static ToronadoIfBwInfo[] sm_FlattopTable = new ToronadoIfBwInfo[0];
        private static ToronadoIfBwInfo[] sm_CustomTable = new ToronadoIfBwInfo[0];

        public ToronadoIfBwInfo[] GaussianTable {
            get { return sm_GaussianTable; }
            set { sm_GaussianTable = value ?? new ToronadoIfBwInfo[0]; }
        }

        public ToronadoIfBwInfo[] FlattopTable {
            get { return sm_FlattopTable; }
            set { sm_FlattopTable = value ?? new ToronadoIfBwInfo[0]; }
        }

        public ToronadoIfBwInfo[] CustomTable {
            get { return sm_CustomTable; }
            set { sm_CustomTable = value ?? new ToronadoIfBwInfo[0]; }
        }

        public int GaussianLength {
            get { return sm_GaussianTable.Length; }
        }

        public int FlattopLength {
            get { return sm_FlattopTable.Length; }
        }

        public int CustomLength {
            get { return sm_CustomTable.Length; }
        }

        /// <summary>
        /// Copies into info the row of the narrowest bandwidth of this type not below the request.
        /// Returns false, leaving info as it was, for an unknown type or a request wider than
        /// every row.
        /// </summary>
        public bool GetIfBwInfo(ref ToronadoIfBwInfo info, double requestBw, IfBwTypeSELECT type) {
            ToronadoIfBwInfo[] table = GetTable(type);
            if (table == null) {
                return false;
            }

            ToronadoIfBwInfo best = null;
            foreach (ToronadoIfBwInfo row in table) {
                if (row != null && row.ifBw >= requestBw * (1.0 - sm_BwTolerance) && (best == null || row.ifBw < best.ifBw)) {
                    best = row;
                }
            }

            if (best == null) {
                return false;
            }

            if (info == null) {
                info = new ToronadoIfBwInfo();
            }
            best.Assign(ref info);
            return true;
        }

        /// <summary>
        /// The widest bandwidth of this type, 0 when it has no rows.
        /// </summary>
        public double GetMaxBandwidth(IfBwTypeSELECT type) {
            ToronadoIfBwInfo[] table = GetTable(type);
            double max = 0.0;
            if (table != null) {
                foreach (ToronadoIfBwInfo row in table) {
                    if (row != null && row.ifBw > max) {
                        max = row.ifBw;
                    }
                }
            }
            return max;
        }

        private ToronadoIfBwInfo[] GetTable(IfBwTypeSELECT type) {
            switch (type) {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    return sm_GaussianTable;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    return sm_FlattopTable;
                case IfBwTypeSELECT.ifbwCUSTOM:
                    return sm_CustomTable;
                default:
                    return null;
            }
        }
    }
}
