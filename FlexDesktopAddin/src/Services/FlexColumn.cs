/*
 * Plain data holder for one column's display and number-formatting settings. Every setter is
 * internal, so only code in this assembly fills it in.
 */
namespace Flex.Desktop.Addin.Services
{
    public class FlexColumn
    {
        public string ColumnName { get; internal set; }
        public string HeadingOrientation { get; internal set; }
        public string HorizontalAlignment { get; internal set; }
        public double Accuracy { get; internal set; }
        /// <summary>
        /// Typed as object, so callers must test or cast the value themselves.
        /// </summary>
        public object CanHaveUnitSymbol { get; internal set; }

        public string RoundingMethod { get; internal set; }

        public bool SuppressLeadingZeros { get; internal set; }
        public bool SuppressSpaces { get; internal set; }
        public bool SuppressTrailingZeros { get; internal set; }

        public string UnitSymbol { get; internal set; }
        public bool UsePlusPrefix { get; internal set; }
        public string DisplayUnits { get; internal set; }

    }
}
