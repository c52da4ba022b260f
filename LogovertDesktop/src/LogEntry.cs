/*
 * One trait reading of one plot. Two entries are equal when their plot identifiers and trait name
 * are equal, whatever their values, so a later reading of the same trait replaces an earlier one.
 */
namespace LogovertDesktop
{
    public class LogEntry
    {
        public Plot PlotIdentifiers { get; set; }
        public string TraitName { get; set; }
        public string TraitData { get; set; }
        public bool IsValid { get; set; }
        public bool WasDeleted { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as LogEntry;
            return other != null
                   && PlotIdentifiers.ID1 == other.PlotIdentifiers.ID1
                   && PlotIdentifiers.ID2 == other.PlotIdentifiers.ID2
                   && PlotIdentifiers.ID3 == other.PlotIdentifiers.ID3
                   && TraitName == other.TraitName;
        }

        public override int GetHashCode()
        {
            return new { PlotIdentifiers.ID1, PlotIdentifiers.ID2, PlotIdentifiers.ID3, TraitName }.GetHashCode();
        }
    }
}
