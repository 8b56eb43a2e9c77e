using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;
using System.Security;
using TeltaTec;

namespace DeepLearningTrainer.data
{
	/// <summary>
	///     Keeps relevant data for starting a python script: the operation and its arguments.
	/// </summary>
	internal class PythonStartInfo
	{
		#region public methods

		/// <summary>
		/// Name of the operation the Python side is asked to run; Args carries its parameters as a
		/// JSON object.
		/// </summary>
		public string Operation { get; set; }

		public JObject Args { get; set; }

		#endregion public methods
	}
}
