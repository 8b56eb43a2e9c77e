using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro.Instrumentation.PerformanceCounters;
using Zenlelio.Micro;

namespace ZenlelioMicro.Tests
{
    public class InstrumentationTests
    {
        // Performance counters are created only when the option switches them on.
        [Fact]
        public void CountersAreOffUnlessTheOptionIsSet()
        {
            var service = new PerformanceCounterFactoryService(new SimpleOptionsService(new Dictionary<string, string>()), new CreateNullLoggerService());
            Assert.IsType<NullPerformanceCounterFactory>(service.Core);
        }
    }
}
