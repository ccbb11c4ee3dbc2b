/*
 * Pairs a virus name with its identifier from AlbeDor.VirusIDS.
 */
namespace SynoZo.Immunitys
{    
    public struct VirusWordDBDefine
    {
        public string VirusName;
        public AlbeDor.VirusIDS VirusID;
    }
}
