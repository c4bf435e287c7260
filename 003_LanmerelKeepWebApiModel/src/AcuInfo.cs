/*
 * Adds web server and caching flags plus a nullable cluster-master string to the controller model.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class AcuInfo : ControllerInfo
    {
        public bool EnableLocalWebServer { get; set; }
        public bool DisableEnhancedCaching { get; set; }
        public string? ClusterMaster { get; set; }
    }
}
