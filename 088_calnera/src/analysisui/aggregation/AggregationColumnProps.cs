namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// The stored state of one aggregation table column (kept in the window settings): the column
    /// by its mapping name, its width (NaN: automatic) and whether it is hidden.
    /// </summary>
    public class AggregationColumnProps
    {
        public string Name { get; set; }

        public double Width { get; set; }

        public bool IsHidden { get; set; }
    }
}
