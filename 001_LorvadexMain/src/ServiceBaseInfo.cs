/*
 * Holds startup results (network, core version, RPC client, registration, Office info) shared with
 * the main window.
 */
namespace LorvadexMain
{
    public class ServiceBaseInfo
    {
        public bool IsNetworkAvailable { get; set; }
        public string CoreVersion { get; set; }
        public GRpcBase.RpcBase RpcScanCleanClient { get; set; }
        public RpcProto.REGINFO RegisterInfo { get; set; }
        public AlbeDor.OfficeInfo OfficeInfo { get; set; }
    }
}
