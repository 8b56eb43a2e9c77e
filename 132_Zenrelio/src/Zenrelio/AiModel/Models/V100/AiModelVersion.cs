/*
 * Describes the JSON shape of a store's models. A model holds categories and versions. Each
 * version names a container image by name and tag, links to a parent version, and carries
 * free-form properties and the APIs it exposes, each with a port and its inputs and outputs.
 */
using System;
using System.Collections.Generic;

namespace Zenrelio.AiModel.Models.V100
{
    public class AiModel
    {
        public Guid Id { get; set; }

        /// <summary>
        ///     Mutable
        /// </summary>
        public string Name { get; set; }

        public string[] Categories { get; set; }

        public AiModelVersion[] Versions { get; set; }
    }

    public class AiModelVersion
    {
        public Guid Id { get; set; }

        /// <summary>
        ///     Mutable
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is Guid.Empty, matching the text in
        /// WellKnownConstants.DefaultParentVersionId.
        /// </summary>
        public Guid ParentVersionId { get; set; }
        public string ImageName { get; set; }
        public string ImageTag { get; set; }

        /// <summary>
        /// Kept as text, so nothing here parses or checks the date format.
        /// </summary>
        public string CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public IDictionary<string, string> Properties { get; set; }

        public ApiInfo[] Apis { get; set; }
    }

    public class ApiInfo
    {
        public string Type { get; set; }
        public string Version { get; set; }
        public int Port { get; set; }
        public InputOutput[] Inputs { get; set; }
        public InputOutput[] Outputs { get; set; }
    }
}
