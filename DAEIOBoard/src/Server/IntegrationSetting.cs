namespace DAEIOBoard
{
    /// <summary>
    /// A facial recognition integration configured on the server. DASettings keeps the chosen one
    /// with its concrete type, so that the service that uses it gets its own settings back.
    /// </summary>
    public class IntegrationSetting
    {
        public int Sys { get; set; }

        public string Name { get; set; }

        /// <summary>The settings page lists integrations by this text.</summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
