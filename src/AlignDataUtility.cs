using System;
using System.Collections.Generic;

// Using Alignment namespace
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;


namespace HADS
{
    public class AlignDataUtility
    {
        /// <summary>
        /// Check availability of the calibration file for the channel and frequency we are interested in
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="indices"></param>
        /// <param name="fileValues"></param>
        /// <returns></returns>
        public static bool CheckCalFilePresentAndHasData(string tableName, int[] indices, out Dictionary<int, double> fileValues)
        {
            bool ret = true;
            
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(tableName) as BasicCalFile;
            fileValues = null;
            if (calFile != null)
            {
                fileValues = calFile.GetTable();
                // A shortcut: asking for more indices than the table has entries can never all
                // match. Duplicate indices can make this reject a request the file could meet.
                if (indices.Length <= fileValues.Count)
                {
                    // Check requested indices are present in the file
                    for (int i = 0; i < indices.Length; i++)
                    {
                        if (!fileValues.ContainsKey(indices[i]))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
                else
                {
                    // Requested list of indices is not fully matched by the file values
                    ret = false;
                }
            }
            else
            {
                // Calibration file is not present
                ret = false;
            }

            return ret;
        }
    }
}
