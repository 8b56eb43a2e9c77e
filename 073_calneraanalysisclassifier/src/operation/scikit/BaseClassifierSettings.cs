/*
 * Holds two string settings for a classifier: a model file path and a configuration name.
 */
namespace calnera.analysis.classifier.operation.scikit
{
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
	public  class BaseClassifierSettings
	{
		public string ModelFilePath { get; set; }
		public string ConfigName { get; set; }
	}
}
