using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using calnera.browser.gradients;
using calnera.objectstoreui.wpf.dialogs;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// The tag choice of a rule in the object style dialog (082): which objects a style rule applies to, and the
    /// rules its tag names must keep before the dialog applies it. The WPF views do not run here; their model does.
    /// </summary>
    public class ObjectStyleTagTests
    {
        private class Site : IObjectStyleSite
        {
            public Site(params string[] tags) { AvailableTags = tags; }
            public bool IsEnabled => true;
            public ICollection<string> AvailableTags { get; }
            public List<FeatureValueItem> FeatureList => null;
            public List<GradientDescriptor> GradientList => null;
            public List<StyleRuleWithState> StyleRules => null;
            public bool OutOfOrderMerge => false;
            public ICommand AutoFeatureRangeCommnd => null;
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public event EventHandler PreviewDisabled { add { } remove { } }
            public void UpdatePreview(ICollection<ObjectStyleModel> styles) { }
            public void ApplyChanged(ICollection<ObjectStyleModel> styles) { }
            public long[] GetSelection() => new long[0];
        }

        [Fact]
        public void NewTagForTheSelectionMustBeNamedNewAndUniqueAnExistingTagMustExist()
        {
            var model = new ObjectStyleTagModel(new Site("nuclei", "cells")) { TagMode = TagMode.Selection, Selection = new long[] { 4, 7 } };

            model.Validate();
            Assert.Equal("Tag name must not be empty", model.FirstError);
            model.NewTagName = "nuclei";
            Assert.Equal("Tag already exists", model.FirstError);
            model.NewTagName = "dividing";
            Assert.False(model.HasErrors);
            Assert.Equal("dividing", model.EffectiveTagName);
            // Another rule of the dialog already gives its selection this name.
            model.HasDuplicateName = true;
            Assert.Equal("Tag name must be unique", model.FirstError);

            // An existing tag: the new name's error goes, the chosen tag must be one of the document's.
            model.TagMode = TagMode.Existing;
            Assert.Equal("Tag name must not be empty", model.FirstError);
            model.ExistingTagName = "spots";
            Assert.Equal("Tag does not exist", model.FirstError);
            model.ExistingTagName = "cells";
            Assert.False(model.HasErrors);
            Assert.Equal("cells", model.EffectiveTagName);

            // A mode the dialog does not know is ignored; all objects need no tag at all.
            model.TagMode = 7;
            Assert.Equal(TagMode.Existing, model.TagMode);
            model.TagMode = TagMode.Global;
            Assert.False(model.HasErrors);
            Assert.Null(model.EffectiveTagName);
        }
    }
}
