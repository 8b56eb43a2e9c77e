using System;
using System.IO;
using com.quararex.common.utils;
using Xunit;

namespace Agent.Tests
{
    /// <summary>Values the agent sends and receives in the platform's binary form.</summary>
    public class QuararexStreamTests
    {
        /// <summary>A network stream: it can be read forward only.</summary>
        private class ForwardOnlyStream : MemoryStream
        {
            public ForwardOnlyStream(byte[] data) : base(data) { }
            public override bool CanSeek { get { return false; } }
        }

        [Fact]
        public void StringIsReadBackFromANetworkStream()
        {
            var written = new MemoryStream();
            new NetworkBinaryWriter(written).Write("SystemRepository");

            var reader = new NetworkBinaryReader(new ForwardOnlyStream(written.ToArray()));

            Assert.Equal("SystemRepository", reader.ReadString());
        }

    }
}
