using calnera.objectstore.features;
using Newtonsoft.Json;
using System;

namespace calnera.objectstore.featureprovider
{
	public record IsFrameTouchedFeatureParameter : CustomFeatureParameter // inheritance to prevent equals copy bug: https://stackoverflow.com/questions/61325396/equals-is-broken-for-record-types-in-c-sharp-9-0
	{
		public string FrameTag;

		public bool PerformPlanewise;

		/// <summary>
		/// The parameter holds no mapped values, so every mapping leaves it unchanged.
		/// </summary>
		public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping) => this;

		/// <summary>
		/// Any deserialization failure returns null; a literal "null" document also gives null.
		/// </summary>
		public static IsFrameTouchedFeatureParameter? FromJSON(string json)
		{
			try
			{
				// Fields missing from the JSON keep their defaults: a null tag and 3D mode.
				return JsonConvert.DeserializeObject<IsFrameTouchedFeatureParameter>(json);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/*		
		Json.Net Documentation: How To Serialize and Deserialize (JSON .NET)
		https://www.newtonsoft.com/json/help/html/SerializingJSON.htm
		*/
	}
}
