/*
 * One row of the license list; CsvHelper maps the columns by position to id, license name and
 * license URL.
 */
using System.Diagnostics;
using CsvHelper.Configuration.Attributes;

namespace Zenlelio.PA.App.UI.ViewModels.Features.LicenseList;

[DebuggerDisplay("{Id} {LicenseUrl}")]
public class LicenseModel
{
    [Index(0)]
    public string Id { get; set; }

    [Index(1)]
    public string LicenseName { get; set; }

    [Index(2)]
    public string LicenseUrl { get; set; }
}
