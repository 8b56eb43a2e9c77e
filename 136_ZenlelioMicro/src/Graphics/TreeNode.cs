using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    ///  Tree Node class whose children collection is observable.
    ///  A node added to the children gets this node as its parent.
    /// </summary>
    public class TreeNode<T>
    {
        private T value;
        private ObservableCollection<TreeNode<T>> children;
        private TreeNode<T> parent;

        /// <summary>
        /// Create a new tree node with the specified nodeValue
        /// </summary>
        /// <param name="nodeValue">The value contained by the node</param>
        public TreeNode(T nodeValue)
        {
            this.value = nodeValue;
            this.children = new ObservableCollection<TreeNode<T>>();
            // Subscribed once here; the collection is never replaced, so the handler stays
            // attached.
            this.children.CollectionChanged += new
       NotifyCollectionChangedEventHandler(Children_CollectionChanged);
        }
        /// <summary>
        /// The value contained by this node
        /// </summary>
        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// The collection of this nodes children
        /// </summary>
        public ObservableCollection<TreeNode<T>> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// The Parent of this node
        /// </summary>
        public TreeNode<T> Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// When a new child is added to the children collection, the newly added node is assigned the tree node that is being modified as the parent.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add assigns a parent. Remove, Replace and Reset leave Parent as it is, so a
            // removed node still points to its old parent.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                //  cache the changed TreeNode instance
                TreeNode<T> changedItem = e.NewStartingIndex >= 0 ? this.children[e.NewStartingIndex] : this.children[this.children.Count - 1];

                //  assign the 'parent' property with 'this' instance
                //  as the TreeNode object being modified
                changedItem.Parent = this;
            }
        }


    }
    /// <summary>
    /// Represents a feature info.
    /// </summary>
    public class ElementFeatureInfo
    {
        /// <summary>
        /// Readonly and exposed only through a getter, so the instance is fixed and callers change
        /// its contents in place.
        /// </summary>
        private readonly System.Collections.ObjectModel.Collection<FeatureItem> selectedFeatures = new System.Collections.ObjectModel.Collection<FeatureItem>();

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the features string.
        /// </summary>
        public string FeaturesString { get; set; }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        public System.Collections.ObjectModel.Collection<FeatureItem> SelectedFeatures
        {
            get
            {
                return selectedFeatures;
            }
        }

        /// <summary>
        /// Makes a flat copy of this <see cref="ElementFeatureInfo"/> object.
        /// </summary>
        /// <returns>A flat copy of this <see cref="ElementFeatureInfo"/> object.</returns>
        public ElementFeatureInfo Clone()
        {
            var result = new ElementFeatureInfo();
            result.Name = this.Name;
            result.FeaturesString = this.FeaturesString;
            // The lock guards only against code that also locks this same collection; Add calls
            // elsewhere do not take the lock.
            lock (SelectedFeatures)
            {
                foreach (var selectedFeature in this.SelectedFeatures)
                {
                    result.SelectedFeatures.Add(selectedFeature.Clone());
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Represents a feature item.
    /// </summary>
    public class FeatureItem
    {
        /// <summary>
        /// Defaults to true, unlike the other bool properties, which default to false.
        /// </summary>
        private bool isNameIncludedInResult = true;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the localized.
        /// </summary>
        /// <value>The name of the localized.</value>
        public string LocalizedName { get; set; }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public string Expression { get; set; }

        /// <summary>
        /// Gets or sets the display unit.
        /// </summary>
        /// <value>The display unit.</value>
        public string DisplayUnit { get; set; }

        /// <summary>
        /// Gets or sets the number of digits.
        /// </summary>
        /// <value>The number of digits.</value>
        public int? NumberOfDigits { get; set; }

        /// <summary>
        /// Gets or sets the expected value.
        /// </summary>
        /// <value>The expected value.</value>
        public double? ExpectedValue { get; set; }

        /// <summary>
        /// Gets or sets the upper tolerance.
        /// </summary>
        /// <value>The upper tolerance.</value>
        public double? UpperTolerance { get; set; }

        /// <summary>
        /// Gets or sets the lower tolerance.
        /// </summary>
        /// <value>The lower tolerance.</value>
        public double? LowerTolerance { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether display is enabled.
        /// </summary>
        /// <value><c>true</c> if the display of this feature is enabled; otherwise, <c>false</c>.</value>
        public bool IsDisplayEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is user defined.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is user defined; otherwise, <c>false</c>.
        /// </value>
        public bool IsUserDefined { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the name shall be included as feature annotation text in the measurement results.
        /// </summary>
        public bool IsNameIncludedInResult
        {
            get
            {
                return this.isNameIncludedInResult;
            }

            set
            {
                this.isNameIncludedInResult = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the feature shall be hidden in the measurement results table.
        /// </summary>
        public bool IsHiddenInResultTable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the feature shall be hidden in the tools section.
        /// </summary>
        public bool IsHiddenOnTool { get; set; }

        /// <summary>
        /// Makes a flat copy of this <see cref="FeatureItem"/> object.
        /// </summary>
        /// <returns>A flat copy of this <see cref="FeatureItem"/> object.</returns>
        public FeatureItem Clone()
        {
            var result = new FeatureItem()
            {
                Name = this.Name,
                LocalizedName = this.LocalizedName,
                Expression = this.Expression,
                DisplayUnit = this.DisplayUnit,
                NumberOfDigits = this.NumberOfDigits,
                ExpectedValue = this.ExpectedValue,
                LowerTolerance = this.LowerTolerance,
                UpperTolerance = this.UpperTolerance,
                IsDisplayEnabled = this.IsDisplayEnabled,
                IsUserDefined = this.IsUserDefined,
                IsNameIncludedInResult = this.IsNameIncludedInResult,
                IsHiddenInResultTable = this.IsHiddenInResultTable,
                IsHiddenOnTool = this.IsHiddenOnTool
            };

            return result;
        }
    }
}
