using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Czi;
using Xunit;

namespace ZenlelioMicro.Tests
{
    public class CziScopeSpecTests
    {
        private static ScopeDescription Scope(string name, string id = null) =>
            new ScopeDescription(id, 2, PixelType.Gray16, 3, 4, new Rectangle(10, 20, 30, 40)) { Name = name };

        // Job: a stack description becomes the scope specs the CZI is created from; unnamed
        // scopes take their place as scene, named ones the dimensions their name gives.
        [Fact]
        public void StackDescriptionGivesTheScopeDimensions()
        {
            var unnamed = new StackDescription();
            unnamed.Scopes.Add(Scope(null));
            unnamed.Scopes.Add(Scope(null));
            var named = new StackDescription();
            named.Scopes.Add(Scope("S3H1"));

            var fromUnnamed = CziScopeSpec.ConvertStackDescription(unnamed);
            var fromNamed = CziScopeSpec.ConvertStackDescription(named);

            Assert.Equal(new Image5dDimensions { Scene = 1 }, fromUnnamed[1].ScopeIndex);
            Assert.Equal(new Image5dDimensions { Scene = 3, Phase = 1 }, fromNamed[0].ScopeIndex);
            Assert.Equal("S3H1", fromNamed[0].ToScopeDescription().Name);
            var bounds = fromNamed[0].Bounds;
            Assert.Equal((10, 20, 30, 40, 2, 4, 3), (bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY, bounds.SizeC, bounds.SizeZ, bounds.SizeT));
        }

        // Stacks CZI cannot hold are refused whole.
        [Theory]
        [InlineData("mixed names")]
        [InlineData("bad name")]
        [InlineData("scope id")]
        public void StacksCziCannotHoldAreRefused(string fault)
        {
            var stack = new StackDescription();
            stack.Scopes.Add(fault == "scope id" ? Scope(null, "1") : Scope(fault == "bad name" ? "X1" : "S0"));
            stack.Scopes.Add(Scope(fault == "bad name" ? "S1" : null));

            Assert.Throws<ArgumentException>(() => CziScopeSpec.ConvertStackDescription(stack));
        }
    }
}
