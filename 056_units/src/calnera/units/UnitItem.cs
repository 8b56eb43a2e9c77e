namespace calnera.units
{
    /// <summary>
    /// One unit of a measure: its name, symbol and factor to the measure's base unit.
    /// </summary>
    public class UnitItem
    {
        public UnitItem(string name, string symbol, double factor)
        {
            Name = name;
            Symbol = symbol;
            Factor = factor;
        }

        public string Name { get; }

        public string Symbol { get; }

        /// <summary>
        /// Value of one of this unit in base unit.
        /// </summary>
        public double Factor { get; }

        public bool UsesSymbol(string symbol) => Symbol == symbol; // the scripting plug-in (061) finds a unit by its symbol

        public override string ToString()
        {
            return Symbol;
        }
    }
}
