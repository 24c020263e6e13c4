namespace SequoiaClientHost.Models
{
    /// <summary>
    /// Startup settings model carrying the optional web service domain.
    /// </summary>
    public class WebWindowStartupSettings
    {
        public string? WebServiceDomain { get; set; }
    }
}
