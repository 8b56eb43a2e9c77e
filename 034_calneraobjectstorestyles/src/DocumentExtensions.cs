/*
 * Enumerates lazily the style rules stored for an image's scope. It yields nothing when the
 * document or image is null. Because this is an iterator, the commands object is only created once
 * enumeration starts, and it is disposed when enumeration ends.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using System.Collections.Generic;

namespace calnera.objectstore.styles
{
    public static class DocumentExtensions
    {
        public static IEnumerable<StyleRule> LoadStyleRules(this IDocument document, IImage5D image, bool useAnalysis)
        {
            if (document is not null && image is not null)
            {
                IObjectStoreFactory factory = FeatureRegistry.Instance.StorageProvider.GetObjectStoreFactory(document, useAnalysis);
                using (IObjectStoreCommands commands = factory.CreateCommands())
                {
                    // An image without a scope ID has no stored rules, so the sequence ends empty.
                    ScopeID? scopeId = commands.GetScopeID(image);
                    if (scopeId is not null)
                    {
                        foreach (StyleRule rule in commands.GetScopeStyleRules(scopeId.Value))
                        {
                            yield return rule;
                        }
                    }
                }
            }
        }
    }
}
