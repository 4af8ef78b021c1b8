/*
 * Appends a plain-text inspection report for one channel to a file in a per-day folder, one
 * section per entry in multiList. For each entry it gathers defect diameters and scratch widths,
 * sorts each group largest first, and writes a dashed header with the entry id. It then lists the
 * defects and scratches, or writes a "NO SCRATCH/DIG" line when both groups are empty. Any
 * exception inside the try block ends the report quietly, and the finally block always closes the
 * writer and then the stream.
 */
using System.Collections.Generic;
using System.Linq;

using SolvoDor.Data;

namespace SolvoDor.Insp
{
    public partial class ImageProcess
    {
        private void WriteDefectReport(ProfileItem profile, int channel)
        {
            int defectIndex = 0;
            var defects = new List<DefectData>();
            var scratches = new List<DefectData>();
            // The date text is appended straight onto _report_folder with no separator, so the
            // result depends on how that folder string ends.
            string folder = string.Format("{0}{1}", InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyy_MM_dd"));

            // This call sits outside the try block, so if it fails the exception reaches the
            // caller.
            System.IO.Directory.CreateDirectory(folder);
            System.IO.FileStream stream = null;
            System.IO.StreamWriter writer = null;

            try
            {
                // The channel is zero-based but the file name is one-based and three digits wide,
                // so channel 0 becomes "_001.txt".
                string path = $"{folder}\\{InspecCommon._product_name}_{InspecCommon._serial_no}_{(channel+1):D3}.txt";
                // Append mode creates the file if it is missing and writes after any existing
                // content, so repeated calls add to the same file.
                stream = new System.IO.FileStream(path, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                writer = new System.IO.StreamWriter(stream);

                for (int resultIdx = 0; resultIdx < multiList.Count; resultIdx++)
                {
                    // These are reset for each result, so every result is collected and written on
                    // its own.
                    defectIndex = 0;
                    defects.Clear();
                    scratches.Clear();
                    if (profile.detect_defects)
                    {
                        for (int zoneIdx = 0; zoneIdx < multiList[resultIdx].inspectList.Count; zoneIdx++)
                        {
                            for (int itemIdx = 0; itemIdx < multiList[resultIdx].inspectList[zoneIdx].resultList.Count; itemIdx++)
                            {
                                for (int infoIdx = 0; infoIdx < multiList[resultIdx].inspectList[zoneIdx].resultList[itemIdx].defectsInfo.Count; infoIdx++)
                                {
                                    // Zones at or beyond profile.zoneCount still get looped over,
                                    // but their defects are left out.
                                    if (zoneIdx < profile.zoneCount)
                                    {
                                        DefectData data = new DefectData();
                                        data.index = (defectIndex)++;
                                        data.val = multiList[resultIdx].inspectList[zoneIdx].resultList[itemIdx].defectsInfo[infoIdx].diameter;
                                        defects.Add(data);
                                    }
                                }
                            }
                        }
                    }
                    if (profile.detect_scratches)
                    {
                        for (int scratchIdx = 0; scratchIdx < multiList[resultIdx].scratches.Count; scratchIdx++)
                        {
                            // Only raw widths strictly above 1.0 count, and they are scaled by
                            // imageRatio afterwards; for example, a width of 1.5 with a ratio of 2
                            // is reported as 3.
                            if (multiList[resultIdx].scratches[scratchIdx].width > 1.0)
                            {
                                DefectData data = new DefectData();
                                data.index = (defectIndex)++;
                                data.val = multiList[resultIdx].scratches[scratchIdx].width * imageRatio;
                                scratches.Add(data);
                            }
                        }
                    }
                    if (defects.Count > 0)
                    {
                        // OrderByDescending is stable, so defects with equal values keep the order
                        // in which they were collected.
                        defects = System.Linq.Enumerable.ToList<DefectData>(System.Linq.Enumerable.OrderByDescending<DefectData, double>(defects, (DefectData o) => o.val));
                    }
                    if (scratches.Count > 0)
                    {
                        scratches = System.Linq.Enumerable.ToList<DefectData>(System.Linq.Enumerable.OrderByDescending<DefectData, double>(scratches, (DefectData o) => o.val));
                    }
                    writer.WriteLine($"{new string('-', 110)}");
                    // The id is padded to two digits, so an id of 3 prints as "RESULT V03".
                    writer.WriteLine($"                                                   RESULT V{multiList[resultIdx].id:D2}");
                    writer.WriteLine($"{new string('-', 110)}");
                    if (defects.Count > 0 || scratches.Count > 0)
                    {
                        if (defects.Count > 0)
                        {
                            for (int k = 0; k < defects.Count; k++)
                            {
                                // The number is left-aligned in three characters, and the value
                                // keeps up to two decimals after a literal space, so 12.345 prints
                                // as " 12.35".
                                writer.WriteLine($"DEFECT #{(k + 1),-3} : {defects[(k)].val: 0.##} um");
                            }
                            if (scratches.Count > 0)
                            {
                                // This separator only appears when both defects and scratches are
                                // present.
                                writer.WriteLine($"{new string('-', 110)}");
                            }
                        }
                        if (scratches.Count > 0)
                        {
                            for (int k = 0; k < scratches.Count; k++)
                            {
                                writer.WriteLine($"SCRATCH #{(k + 1),-3} : {scratches[(k)].val: 0.##} um");
                            }
                        }
                    }
                    else
                    {
                        // This is also written when both detection flags in the profile are off.
                        writer.WriteLine($"NO SCRATCH/DIG");
                    }
                }
            }
            catch
            {
                return;   //파일이 오픈돼있는 경우는 기록못함 스킵.
            }
            finally
            {
                // The writer is closed first so that its buffered text is flushed before the
                // stream closes.
                writer?.Close();
                stream?.Close();
            }
        }
    }
}
