/*
 * Adds a WHERE clause that keeps objects whose bounds on one axis overlap a closed integer range.
 * Placeholder {3} is the maximum and {2} is the minimum. For example, with axis X and range 10 to
 * 20, Bounds_X1 = 15 and Bounds_X2 = 30 passes.
 */
namespace calnera.objectstore.sqlite.queries
{
    internal class BoundsCondition : IQueryPart
    {
        private string m_axis;
        private int m_minimum;
        private int m_maximum;

        public BoundsCondition(string axis, int minimum, int maximum)
        {
            m_axis = axis;
            m_minimum = minimum;
            m_maximum = maximum;
        }

        public void Build(IQueryBuilder builder)
        {
            var objectsTableAlias = builder.ObjectsTableAlias;
            builder.AddWhere(string.Format("{0}.Bounds_{1}1 <= {3} AND {0}.Bounds_{1}2 >= {2}", objectsTableAlias, m_axis, m_minimum, m_maximum));
        }
    }
}
