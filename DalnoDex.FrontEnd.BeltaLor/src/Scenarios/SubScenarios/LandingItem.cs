namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// The server picked on the landing page. Either value may be null, in which case the current
    /// client's value stays.
    /// </summary>
    public class LandingItem
    {
        public string Url { get; set; }

        public string EngineName { get; set; }
    }
}
