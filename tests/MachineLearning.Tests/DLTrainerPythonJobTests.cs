using System;
using System.IO;
using calnera.browser.jobs;
using DeepLearningTrainer.data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The deep-learning trainer's Python job: it runs the operation's script with python3, passes
    /// the arguments as a JSON file and reads the script's "calnera:key=value" lines.
    /// </summary>
    public class DLTrainerPythonJobTests : IDisposable
    {
        private readonly string m_script = Path.Combine(Path.GetTempPath(), "dljob-" + Guid.NewGuid().ToString("N") + ".py");

        public void Dispose() => File.Delete(m_script);

        private PythonJob CreateJob(string scriptBody, JObject args)
        {
            File.WriteAllText(m_script,
                "import sys, json\n" +
                "op = sys.argv[sys.argv.index('-o') + 1]\n" +
                "args = json.load(open(sys.argv[sys.argv.index('-s') + 1]))\n" + scriptBody);
            return new PythonJob(new PythonStartInfo { Operation = "Train_segmentation", Args = args }) { ScriptPath = m_script };
        }

        /// <summary>A script that reports its values and success: the job succeeds and keeps the values.</summary>
        [Fact]
        public void ScriptReportingSuccessGivesItsValues()
        {
            var job = CreateJob(
                "print('calnera:progress=50')\n" +
                "print('calnera:onnx_path=' + args['base_folder'] + '/' + op + '.onnx')\n" +
                "print('calnera:success=1')\n",
                new JObject { ["base_folder"] = "/tmp/training" });

            Assert.Equal(JobResult.Successful, JobRunner.RunJob(job));
            Assert.Empty(job.Errors);
            Assert.Equal("/tmp/training/Train_segmentation.onnx", job.Variables["onnx_path"]);
        }

        /// <summary>
        /// A script that reports an error (with an escaped line break) and exits with 1 fails the job,
        /// and so does one that exits cleanly without the success line.
        /// </summary>
        [Fact]
        public void ScriptErrorOrMissingSuccessFailsTheJob()
        {
            var failing = CreateJob("print('calnera:error=no GPU\\\\nfound')\nsys.exit(1)\n", new JObject());
            Assert.Equal(JobResult.Failed, JobRunner.RunJob(failing));
            Assert.Equal("no GPU" + Environment.NewLine + "found", Assert.Single(failing.Errors));

            var silent = CreateJob("print('calnera:progress=100')\n", new JObject());
            Assert.Equal(JobResult.Failed, JobRunner.RunJob(silent));
            Assert.Empty(silent.Errors);
        }
    }
}
