using System;
using System.IO;
using com.quararex.common;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json.Linq;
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

        [Fact]
        public void TimespanKeepsItsDatesThroughTheStream()
        {
            var start = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            var end = new DateTime(2024, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            var written = new MemoryStream();
            new TimespanPrimitive(new Timespan(start, end, "D")).writeToStream(written);

            var read = TimespanPrimitive.readFromStream(new MemoryStream(written.ToArray()));

            Assert.Equal(start, read.getStart());
            Assert.Equal(end, read.getEnd());
        }

        [Fact]
        public void DatetimeKeepsItsDateThroughJson()
        {
            var date = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            var json = new JObject { { "value", new DatetimePrimitive(date).getJSONSerializedValue() } }.ToString();

            var read = DatetimePrimitive.convertFromObject(JObject.Parse(json).Value<long>("value"));

            Assert.Equal(date, read.getTypedValue());
        }

        [Fact]
        public void TimespanKeepsItsDatesThroughJson()
        {
            var start = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            var end = new DateTime(2024, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            var json = new JObject { { "value", new TimespanPrimitive(new Timespan(start, end, "D")).getJSONSerializedValue() } }.ToString();

            var read = TimespanPrimitive.convertFromObject(JObject.Parse(json).Value<JObject>("value"));

            Assert.Equal(start, read.getStart());
            Assert.Equal(end, read.getEnd());
        }

        [Fact]
        public void TimespanSerializedValueIsItsText()
        {
            var start = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            var end = new DateTime(2024, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            var row = new ValueCollection { { "span", new TimespanPrimitive(new Timespan(start, end, "D")) } };

            Assert.Equal("2024-03-01T08:00:00.0000000Z,2024-03-02T08:00:00.0000000Z,D", (string)row.getSerializedValue("span"));
        }

        [Fact]
        public void EventRowBuiltThroughNamedObjectHasItsCategory()
        {
            var definition = new EventDefinition("DataChange", "");
            definition.setCategory("Data");
            NamedObject named = definition;

            ValueCollection row = named.toValueCollection();

            Assert.Equal("Data", row.getStringValue("category"));
        }

        [Fact]
        public void HttpCode404IsTheNotFoundStatus()
        {
            var status = RESTAPIConstants.StatusCode.fromHttpCode(404);

            Assert.Equal("STATUS_NOT_FOUND", status.name());
        }
    }
}
