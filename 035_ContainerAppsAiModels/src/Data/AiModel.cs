using ContainerApps.Model;
using ContainerApps.Model.API;
using ContainerApps.Model.Requirements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContainerApps.AiModels.Data
{
    /// <summary>
    /// Represents an AI model.
    /// </summary>
    public class AiModel : IEquatable<AiModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AiModel"/> class.
        /// </summary>
        public AiModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AiModel"/> class.
        /// </summary>
        /// <param name="id">Model id.</param>
        /// <param name="name">Model name.</param>
        /// <param name="categories">Model categories.</param>
        public AiModel(Guid id, string name, IEnumerable<string> categories)
        {
            // The parameterless constructor leaves Categories null, but this one never does: a
            // null argument becomes an empty array.
            Id = id;
            Name = name;
            Categories = categories?.ToArray() ?? Array.Empty<string>();
        }

        /// <summary>
        /// Gets the model id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the model name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the model category.
        /// </summary>
        public string[] Categories { get; set; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is AiModel aiModel && Equals(aiModel);
        }

        /// <inheritdoc/>
        public bool Equals(AiModel other)
        {
            if (other == null)
            {
                return false;
            }

            // Name must be non-null on this instance or the comparison throws; the match is
            // ordinal and case-sensitive.
            if (!Id.Equals(other.Id)
                || !Name.Equals(other.Name, StringComparison.Ordinal))
            {
                return false;
            }

            // Two null category arrays count as equal; a null against an empty array does not.
            if (Categories == null && other.Categories == null)
            {
                return true;
            }

            // Order matters: ["a","b"] and ["b","a"] differ.
            return other.Categories != null && Categories?.SequenceEqual(other.Categories) == true;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Only Id is hashed, which stays consistent with Equals because equal models always
            // share an Id.
            return Id.GetHashCode();
        }
    }

    /// <summary>
    /// Represents a model's version.
    /// </summary>
    public class AiModelVersion : IEquatable<AiModelVersion>, IContainerApp
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AiModelVersion"/> class.
        /// </summary>
        public AiModelVersion()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AiModelVersion"/> class.
        /// </summary>
        /// <param name="parentModel">Parent <see cref="AiModel"/>.</param>
        /// <param name="id">Version ID.</param>
        /// <param name="parentVersionId">Parent version ID.</param>
        /// <param name="name">Version name.</param>
        /// <param name="imageName">Image name in Container registry.</param>
        /// <param name="imageTag">Image verion in Container registry.</param>
        /// <param name="createdAt">Time of creation.</param>
        /// <param name="createdBy">Version creator.</param>
        /// <param name="apis">List of <see cref="IExposedApiSpec"/> of this version.</param>
        /// <param name="requirements">List of requirements of this version.</param>
        /// <param name="properties">Version properties.</param>
        public AiModelVersion(AiModel parentModel, Guid id, Guid parentVersionId, string name, string imageName, string imageTag, string createdAt, string createdBy,
            IEnumerable<IExposedApiSpec> apis, IRequirements requirements, IDictionary<string, string> properties)
        {
            ParentModel = parentModel;
            Id = id;
            ParentVersionId = parentVersionId;
            Name = name;
            ImageName = imageName;
            ImageTag = imageTag;
            CreatedAt = createdAt;
            CreatedBy = createdBy;
            Apis = apis;
            Requirements = requirements;
            Properties = properties;
        }

        /// <inheritdoc/>
        public string Type => "Ai Model Version";

        /// <summary>
        /// Gets the parent model.
        /// </summary>
        public AiModel ParentModel { get; set; }

        /// <summary>
        /// Gets the version ID.
        /// </summary>
        public Guid Id { get; set; }

        /// <inheritdoc/>
        public Guid ParentVersionId { get; set; }

        /// <inheritdoc/>
        public string Name { get; set; }

        /// <inheritdoc/>
        public string ImageName { get; set; }

        /// <inheritdoc/>
        public string ImageTag { get; set; }

        /// <inheritdoc/>
        public bool IsImageAvailable { get; set; }

        /// <inheritdoc/>
        public string CreatedAt { get; set; }

        /// <inheritdoc/>
        public string CreatedBy { get; set; }

        /// <inheritdoc/>
        public IEnumerable<IExposedApiSpec> Apis { get; set; }

        /// <inheritdoc/>
        public IRequirements Requirements { get; set; }

        /// <inheritdoc/>
        public IDictionary<string, string> Properties { get; set; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is AiModelVersion model && Equals(model);
        }

        /// <inheritdoc/>
        public bool Equals(AiModelVersion other)
        {
            // ParentModel, Name, ImageName and ImageTag must be non-null here or this throws; Name
            // and the image fields use default string equality.
            return Id.Equals(other?.Id) && ParentModel.Equals(other.ParentModel)
                && Name.Equals(other.Name) && ImageName.Equals(other.ImageName) && ImageTag.Equals(other.ImageTag);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hash uses only Id, matching the Id check in Equals.
            return Id.GetHashCode();
        }
    }
}
