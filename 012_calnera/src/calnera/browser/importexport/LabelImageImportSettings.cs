/*
 * Settings passed to the labeled-image object writer: an object store factory, channel tags by
 * channel identifier and an optional target scope.
 */
using System.Collections.Generic;
using calnera.objectstore;

namespace calnera.browser.importexport;

public class LabelImageImportSettings
{
    public IObjectStoreFactory? ObjectStoreFactory { get; set; }
    public IDictionary<ObjectLabelImageConversion.ChannelIdentifier, string>? ChannelTags { get; set; }
    public ScopeID? TargetScope;
}
