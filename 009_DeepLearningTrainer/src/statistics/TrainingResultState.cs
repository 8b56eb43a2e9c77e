/*
 * Training run outcomes. StringEnumConverter makes Json.NET write and read them by name, such as
 * "Canceled", instead of by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeepLearningTrainer.statistics
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TrainingResultState
    {
        Succeeded = 0,
        Failed,
        Canceled,
        StoppedEarly,
    }
}
