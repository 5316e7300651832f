/*
 * Named integer values for the featureId that node feature lookups such as GetFeature and
 * HasFeature take. All values are distinct, so each one can key a node's feature dictionary
 * without overwriting another.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public static class NodeFeatures
    {
        public const int NodeID = 1;
        public const int Sysname = 2;
        public const int MacAddressList = 4;
        public const int IpAddressList = 6;
        public const int CdpDeviceIDList = 101;
        public const int StpBridgeID = 102;
        public const int PortInterfaceMap = 250;
        public const int InterfaceIndexMap = 251;
        public const int InterfaceAddressList = 260;
        public const int RouteTable = 270;
        public const int SubnetMembership = 280;
        public const int SubnetGateway = 290;
        public const int BaseBridgeAddress = 300;
        public const int CamTable = 310;
        public const int CdpEntryItemList = 360;
    }
}
