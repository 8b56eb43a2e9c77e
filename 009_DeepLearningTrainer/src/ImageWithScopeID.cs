/*
 * Pairs an image with its object-store scope; record value equality lets these be compared in set
 * operations.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace DeepLearningTrainer;

internal record ImageWithScopeID
{
    public required IImage5D Image { get; init; }
    public required ScopeID ScopeID { get; init; }
}
