/*
 * Merges the per-item CSV files written by each "ExportObjectFeatures" parameter of a batch
 * analysis into one summary CSV per parameter. The constructor walks every batch item for each
 * such parameter and keeps the resolved ".csv" paths. For each path it also keeps a line of quoted
 * File, ImageSet and ROI columns that identifies where the rows came from. `run` then writes each
 * summary file. The header is taken from the first input that has a line, with the three extra
 * column names in front. Every data row of every existing input follows, prefixed with that
 * input's identifying columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calnera.analysis.core;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.analysisui.dialogs
{
    internal class BatchAnalysisSummaryJob : Job
    {
        private const string ExcelExportOperationID = "calnera.analysis.store.ExportObjectFeatures";

        private const string HeaderColumns = "\"File\",\"ImageSet\",\"ROI\",";

        private List<Summary> m_summaries = new List<Summary>();

        /// <summary>
        /// One output file and its inputs; InputFiles and InputColumns are parallel lists, so index
        /// i of one always belongs to index i of the other.
        /// </summary>
        private class Summary
        {
            public string OutputFile;

            public List<string> InputFiles = new List<string>();

            public List<string> InputColumns = new List<string>();
        }

        public BatchAnalysisSummaryJob(BatchAnalysisSettings settings)
        {
            HashSet<string> hashSet = new HashSet<string>();
            // Each matching parameter yields one Summary; GetOutputFilename shares hashSet across
            // them so two parameters never get the same base name.
            foreach (BatchAnalysisParameter item in settings.Parameter.Where((BatchAnalysisParameter x) => x.OperationTypeId == "calnera.analysis.store.ExportObjectFeatures"))
            {
                Summary summary = new Summary();
                summary.OutputFile = GetOutputFilename(settings, item, hashSet);
                Summary summary2 = summary;
                foreach (BatchAnalysisItem item2 in settings.Items)
                {
                    // item.Value is read right after this call for each batch item, so the path
                    // checked below is the one resolved for item2.
                    settings.ProcessParameter(item, item2);
                    if (item.Value.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        summary2.InputFiles.Add(item.Value);
                        // The trailing comma lets the input line follow directly; EscapeString
                        // returns empty for null, so an item without ROI gives `"a.tif","Set1",,`.
                        summary2.InputColumns.Add($"{EscapeString(item2.Filename)},{EscapeString(item2.ScopeName)},{EscapeString(item2.Roi?.ToString())},");
                    }
                }
                // Parameters whose items produced no ".csv" value are dropped, so run never
                // creates an empty output for them.
                if (summary2.InputFiles.Count > 0)
                {
                    m_summaries.Add(summary2);
                }
            }
            // With a single summary, the user's CSV name alone is used, without the
            // "-OperationName" suffix.
            if (m_summaries.Count == 1)
            {
                SetSimpleOutputFilename(m_summaries[0], settings);
            }
        }

        public override JobResult run(IProgressMonitor monitor) => RunColumnMode(monitor);

        private JobResult RunColumnMode(IProgressMonitor monitor)
        {
            // Progress units are input files across all summaries, e.g. 2 summaries of 3 inputs
            // each give 6.
            monitor.BeginTask(m_summaries.Sum((Summary x) => x.InputFiles.Count));
            foreach (Summary summary in m_summaries)
            {
                // True until a header has been written; the header comes from the first input of
                // this summary that has at least one line.
                bool flag = true;
                monitor.Task = summary.OutputFile;
                // CreateText replaces any existing file with the same name.
                using (StreamWriter streamWriter = File.CreateText(summary.OutputFile))
                {
                    for (int i = 0; i < summary.InputFiles.Count; i++)
                    {
                        string text = summary.InputFiles[i];
                        string arg = summary.InputColumns[i];
                        if (monitor.IsCanceled)
                        {
                            // Returning here disposes the writer, so the current output keeps only
                            // the rows written so far.
                            return JobResult.Cancel;
                        }
                        monitor.SubTask = text;
                        if (File.Exists(text))
                        {
                            using (StreamReader streamReader = File.OpenText(text))
                            {
                                // The first line of every input is treated as its header; only the
                                // first one reaches the output, and later ones are skipped.
                                string line = streamReader.ReadLine();
                                if (line != null)
                                {
                                    if (flag)
                                    {
                                        streamWriter.Write(HeaderColumns);
                                        streamWriter.WriteLine(line);
                                        flag = false;
                                    }
                                    for (line = streamReader.ReadLine(); line != null; line = streamReader.ReadLine())
                                    {
                                        streamWriter.Write(arg);
                                        streamWriter.WriteLine(line);
                                    }
                                }
                            }
                            // Progress only advances for inputs that exist on disk.
                            monitor.Worked();
                        }
                    }
                }
            }
            monitor.Done();
            return JobResult.Okay;
        }

        private JobResult RunSimpleMode(IProgressMonitor monitor)
        {
            monitor.BeginTask(m_summaries.Sum((Summary x) => x.InputFiles.Count));
            foreach (Summary summary in m_summaries)
            {
                monitor.Task = summary.OutputFile;
                using StreamWriter streamWriter = File.CreateText(summary.OutputFile);
                foreach (string inputFile in summary.InputFiles)
                {
                    if (monitor.IsCanceled)
                    {
                        return JobResult.Cancel;
                    }
                    monitor.SubTask = inputFile;
                    using (StreamReader streamReader = File.OpenText(inputFile))
                    {
                        for (string text = streamReader.ReadLine(); text != null; text = streamReader.ReadLine())
                        {
                            streamWriter.WriteLine(text);
                        }
                        streamWriter.WriteLine();
                    }
                    monitor.Worked();
                }
            }
            monitor.Done();
            return JobResult.Okay;
        }

        /// <summary>
        /// Wraps a CSV field in quotes and doubles inner quotes, e.g. He said "hi" becomes "He said
        /// ""hi""".
        /// </summary>
        private static string EscapeString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Builds AnalysisFolder\[csvname-]Name.csv. Invalid file-name characters in the operation
        /// name become "_", e.g. "Area/Size" to "Area_Size". A repeated base name gets a counter,
        /// e.g. a second "Stats" becomes "Stats1". Uniqueness is checked before the CSV prefix is
        /// added.
        /// </summary>
        private static string GetOutputFilename(BatchAnalysisSettings settings, BatchAnalysisParameter batchParameter, ISet<string> usedFileNames)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            string text = string.Join("_", batchParameter.OperationName.Split(invalidFileNameChars));
            string fileName = text;
            int i = 1;
            while (usedFileNames.Contains(fileName))
            {
                fileName = $"{text}{i++}";
            }
            usedFileNames.Add(fileName);
            if (!string.IsNullOrWhiteSpace(settings.CSVFilename))
            {
                fileName = Path.GetFileNameWithoutExtension(settings.CSVFilename) + "-" + fileName;
            }
            return $"{settings.AnalysisFolder}{Path.DirectorySeparatorChar}{fileName}.csv";
        }

        /// <summary>
        /// Leaves the name from GetOutputFilename untouched when no CSV name is set.
        /// </summary>
        private static void SetSimpleOutputFilename(Summary summary, BatchAnalysisSettings settings)
        {
            if (!string.IsNullOrWhiteSpace(settings.CSVFilename))
            {
                summary.OutputFile = $"{settings.AnalysisFolder}{Path.DirectorySeparatorChar}{Path.GetFileNameWithoutExtension(settings.CSVFilename)}.csv";
            }
        }
    }
}
