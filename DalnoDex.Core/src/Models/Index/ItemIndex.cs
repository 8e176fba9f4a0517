namespace DalnoDex.Core.Models.Index
{
    /// <summary>
    /// One statement of a group statement in the data index, with its IRT parameters.
    /// </summary>
    public class ItemIndex
    {
        public string StatementId { get; set; }
        public double ParameterA { get; set; }
        public double ParameterB { get; set; }
        public UnscoreFlagType UnscoreFlag { get; set; }
    }
}
