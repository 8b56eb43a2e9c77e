/*
 * Keeps pages in a list that callers fill through Items, which PageCount and GetPage then read;
 * Initialize is an empty hook that ExporterBase calls before any page is read.
 */
using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace ExcelExport;

public class DataSource : IDataSource
{
    List<IDataPage> m_items;


    public DataSource()
    {
        m_items = new List<IDataPage>();
    }

    public virtual int PageCount
    {
        get
        {
            return m_items.Count;
        }
    }
    public virtual IDataPage GetPage(int index)
    {
        return m_items[index];
    }

    public List<IDataPage> Items => m_items;

    public virtual void Initialize( IProgressMonitor monitor )
    {
    }
}
