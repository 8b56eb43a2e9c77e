/*
 * JSON shape of a GPU description, holding its name and global memory in megabytes, under fixed
 * property names.
 */
namespace DeepLearningTrainer.statistics
{
    using Newtonsoft.Json;

    internal class GPUData
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("globalMemoryInMB")]
        public int GlobalMemoryInMB
        {
            get;
            set;
        }
    }
}
