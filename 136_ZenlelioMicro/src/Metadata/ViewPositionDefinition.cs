using System.Globalization;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The positions of one view (V index) of a multi-view acquisition: a
    /// <see cref="PositionDefinition"/> that knows the view it belongs to.
    /// </summary>
    public class ViewPositionDefinition : PositionDefinition
    {
        public ViewPositionDefinition()
        {
        }

        public ViewPositionDefinition(int index)
        {
            Index = index;
        }

        /// <summary>The V index of the view.</summary>
        public int Index { get; set; }

        public new ViewPositionDefinition Clone()
        {
            var view = new ViewPositionDefinition(Index);
            ClonePositionDefinitionItems(view);
            return view;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            Index = st.GetAttributeValue("Index", 0);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("Index", Index.ToString(CultureInfo.InvariantCulture));
        }
    }
}
