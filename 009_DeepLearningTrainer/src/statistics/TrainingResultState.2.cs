/*
 * Declares training outcomes; Newtonsoft serializes them to JSON by name, not number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace DeepLearningTrainer.statistics
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum TrainingResultState
	{
		Succeeded = 0,
		Failed = 1,
		Canceled = 2,
		StoppedEarly = 3
	}
}
