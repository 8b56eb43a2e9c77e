using com.quararex.metadata;

namespace com.quararex.types.data.sorters
{
	/// <summary>A row sorter of an InfoTable; implementations also implement IComparer of ValueCollection.</summary>
	public interface ISort
	{
		void resolveFields(DataShapeDefinition metadata);
		string getFieldName();
		void setFieldName(string value);
		bool isAscending();
		void setAscending(bool value);
		int Compare(com.quararex.types.collections.ValueCollection r1, com.quararex.types.collections.ValueCollection r2);
	}
}
