namespace DAEIOBoard
{
    /// <summary>The login and directory of the SAFR face recognition service.</summary>
    public class IntegrationSettingSafr : IntegrationSetting
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string Directory { get; set; }
    }
}
