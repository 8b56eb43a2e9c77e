using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;

namespace com.quararex.types.data.filters
{
	/// <summary>A row filter of an InfoTable: fields are resolved against the table's data shape first.</summary>
	public interface IFilter
	{
		void resolveFields(DataShapeDefinition metadata);
		bool evaluateFilter(ValueCollection row);
		bool evaluateValue(IPrimitiveType value);
		string getFilterExpression();
	}
}
