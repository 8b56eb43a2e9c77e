/*
 * Reads the embedded semicolon-separated license list into LicenseModel records, trims the fields
 * and returns an array that has been fully read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Features.LicenseList;

public class LicenseModelProvider
{
    public IEnumerable<LicenseModel> GetAll()
    {
        ManifestFileLoader fileLoader = new(typeof(LicenseModelProvider).Assembly, "Zenlelio.PA.App.UI.ViewModels");
        using StreamReader textReader = fileLoader.GetReader("Features.LicenseList.licenses.csv");
        CsvConfiguration configuration = new(CultureInfo.InvariantCulture)
                                         {
                                             MissingFieldFound = null,
                                             Delimiter = ";",
                                             TrimOptions = TrimOptions.Trim
                                         };
        // leaveOpen is true, so the parser does not own the reader; the using declaration above
        // closes it when the method returns.
        CsvReader csvReader = new(new CsvParser(textReader, configuration, true));
        // Records are read lazily, and under the default configuration the first row is taken as
        // the header; ToArray below reads them all while the reader is still open.
        IEnumerable<LicenseModel> records = csvReader.GetRecords<LicenseModel>();

        return records.Select(item =>
        {
            item.LicenseUrl = item.LicenseUrl.Trim();

            return item;
        }).ToArray();
    }
}
