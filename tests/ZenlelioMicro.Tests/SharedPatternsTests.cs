using System.Linq;
using Xunit;
using Zenlelio.Micro.SharedPatterns.Functional;

namespace ZenlelioMicro.Tests
{
    public class SharedPatternsTests
    {
        [Fact]
        public void OptionMapBindAndWhere()
        {
            Option<int> some = Factories.Some(3);
            Option<int> none = Factories.None;

            Assert.Equal((Option<int>)Factories.Some(6), some.Map(x => x * 2));
            Assert.True(none.Map(x => x * 2).IsNone);
            Assert.True(some.Where(x => x > 5).IsNone);
            Assert.True(some.Bind(x => x > 1 ? (Option<string>)Factories.Some("ok") : Factories.None).IsSome);
        }

        [Fact]
        public void SequenceIsNoneWhenAnyItemIsNone()
        {
            var all = new Option<int>[] { Factories.Some(1), Factories.Some(2) }.Sequence();
            var broken = new Option<int>[] { Factories.Some(1), Factories.None }.Sequence();

            Assert.Equal(new[] { 1, 2 }, all.Match(v => v.ToArray(), new int[0]));
            Assert.True(broken.IsNone);
        }
    }
}
