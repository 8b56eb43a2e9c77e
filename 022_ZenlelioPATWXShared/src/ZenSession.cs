/*
 * Reads one session record from an XML status document and exposes it as a one-row info table. The
 * constructor parses an app start element, which gives only a start time, or an uptime element,
 * which adds an end time and a duration in minutes. Times are parsed as MM/dd/yyyy HH:mm:ss and
 * truncated to the minute. Any parse failure is logged and rethrown from the constructor.
 */
using NLog;
using System;
using System.Linq;
using System.Xml;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace Zenlelio.PA.TWX.Shared
{
    public class ZenSession
    {
        private static readonly ILogger Log = LogManager.GetLogger("ZenSession");

        public enum ZenSessionType
        {
            TWXAppStartInfo, TWXUptimeInfo
        }

        /// <summary>
        /// Keeps its default value, TWXAppStartInfo, when the document contains neither element.
        /// </summary>
        public ZenSessionType Type;
        public string ProcessId { get; private set; }
        public DateTime StartDateTime { get; private set; }
        public DateTime? EndDateTime { get; private set; }
        public double? Duration { get; private set; }

        public ZenSession(XmlDocument xmlDocument)
        {
            ParseZenSessionInformation(xmlDocument);
        }

        private void ParseZenSessionInformation(XmlDocument xmlDocument)
        {
            try
            {
                // The XPath matches the first such element under any Status node in the document.
                var twxAppStartInfo = xmlDocument.SelectSingleNode("//Status/TWXAppStartInfo");
                if (twxAppStartInfo != null)
                {
                    Type = ZenSessionType.TWXAppStartInfo;
                    ProcessId = twxAppStartInfo["ProcessId"]?.InnerText;
                    if (string.IsNullOrEmpty(ProcessId))
                    {
                        throw new ArgumentException("ZEN Session: TWXAppStartInfo doesn't contain 'ProcessId' Tag");
                    }

                    // A missing or empty start time is only logged, and StartDateTime then keeps
                    // DateTime.MinValue.
                    var dtString = twxAppStartInfo["StartDateTime"]?.InnerText;
                    if (!string.IsNullOrEmpty(dtString))
                    {
                        StartDateTime = parseZenDatetime(dtString);
                    }
                    else
                    {
                        Log.Error("Failed parsing startDateTime for ZenSession {Start}", dtString);
                    }
                }

                // This is checked after the start element, so a document holding both elements
                // ends up typed as uptime, with its values overwriting the start info.
                var twxUptimeInfo = xmlDocument.SelectSingleNode("//Status/TWXUptimeInfo");
                if (twxUptimeInfo != null)
                {
                    Type = ZenSessionType.TWXUptimeInfo;
                    ProcessId = twxUptimeInfo["ProcessId"]?.InnerText;
                    if (!string.IsNullOrEmpty(ProcessId))
                    {
                        // Unlike the start branch, both times are required here: a missing one
                        // passes null to ParseExact, which throws and fails the constructor.
                        StartDateTime = parseZenDatetime(twxUptimeInfo["StartDateTime"]?.InnerText);
                        EndDateTime = parseZenDatetime(twxUptimeInfo["EndDateTime"]?.InnerText);
                        // Example: a start of 10:00:45 and an end of 11:30:10 become 10:00 and
                        // 11:30, giving 90 minutes.
                        Duration = CalculateDuration(StartDateTime, (DateTime) EndDateTime);
                    }
                    else
                    {
                        throw new ArgumentException("ZEN Session: TWXUptimeInfo doesn't contain 'ProcessId' Tag");
                    }
                }
            }
            catch (Exception ex)
            {
                // ArgumentExceptions for a missing ProcessId also land here, so they are logged
                // before they leave the constructor.
                Log.Error("Failed to parse ZEN Session information: " + ex.Message);
                throw ex;
            }
        }

        private static double CalculateDuration(DateTime startDateTime, DateTime endDateTime)
        {
            // The initial -1 is never returned, because a failed subtraction is logged and
            // rethrown.
            double result = -1d;
            try
            {
                result = endDateTime.Subtract(startDateTime).TotalMinutes;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while calculating duration from {0} and {1} - Error: {2}", startDateTime, endDateTime, ex.Message);
                throw;
            }
            return result;
        }


        /// <summary>
        /// Builds a table with four columns (ProcessId, StartDateTime, EndDateTime, Duration) and a
        /// single row. Optional values are left out of the row instead of being filled with
        /// defaults.
        /// </summary>
        public InfoTablePrimitive GetZenSessionInfoTableWithEntry()
        {
            var infoTable = new InfoTable();
            var fieldDefinitions = new FieldDefinitionCollection();

            fieldDefinitions.addFieldDefinition(new FieldDefinition("ProcessId", BaseTypes.STRING));
            fieldDefinitions.addFieldDefinition(new FieldDefinition("StartDateTime", BaseTypes.DATETIME));
            fieldDefinitions.addFieldDefinition(new FieldDefinition("EndDateTime", BaseTypes.DATETIME));
            fieldDefinitions.addFieldDefinition(new FieldDefinition("Duration", BaseTypes.NUMBER));

            var shapeDefinition = new DataShapeDefinition(fieldDefinitions);
            infoTable.setDataShape(shapeDefinition);

            var valueCollection = new ValueCollection();
            valueCollection.setValue("ProcessId", new StringPrimitive(ProcessId));
            valueCollection.setValue("StartDateTime", new DatetimePrimitive(StartDateTime));
            if (EndDateTime != null)
                valueCollection.setValue("EndDateTime", new DatetimePrimitive((DateTime)EndDateTime));

            // Only positive durations are written, so a start and end in the same minute, or an
            // end before the start, leave Duration empty.
            if (Duration != null && Duration > 0)
                valueCollection.setValue("Duration", new NumberPrimitive((double) Duration));


            infoTable.addRow(valueCollection);

            return new InfoTablePrimitive(infoTable);
        }

        private DateTime parseZenDatetime(string dateTime)
        {
            string format = "MM/dd/yyyy HH:mm:ss";
            // Parsing uses the invariant culture, so the format does not depend on machine
            // settings; a null or mismatching string throws.
            var parsedDateTime = DateTime.ParseExact(dateTime, format, System.Globalization.CultureInfo.InvariantCulture);
            // Subtracting the seconds leaves whole minutes, e.g. 14:07:42 becomes 14:07:00, so
            // durations are always whole minutes.
            parsedDateTime = parsedDateTime.AddSeconds(-1 * parsedDateTime.Second);

            return parsedDateTime;
        }
    }
}
