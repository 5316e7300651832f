/*
 * Checks the parsing, equality and classification rules of the framework's network value types
 * directly, with no engine run. Each factory is expected to return null for input it cannot
 * accept, so every test pairs accepted forms with refused ones.
 */
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class NetworkValueTests
    {
        [Fact]
        public void IpAddress_ParsesBothFamiliesAndRefusesBadInput()
        {
            Assert.Equal("192.168.1.10", Ip("192.168.1.10").ToString());
            Assert.Equal(Ip("10.0.0.1"), Ip("10.0.0.1"));
            // An IPv4-mapped IPv6 address is a different value from the plain IPv4 address;
            // equality does not fold the two families together.
            Assert.NotEqual(Ip("10.0.0.1"), Ip("::ffff:10.0.0.1"));
            // Uppercase IPv6 text comes back lowercase.
            Assert.Equal("fe80::1", Ip("FE80::1").ToString());
            Assert.True(Ip("127.5.0.1").IsLoopback());
            Assert.True(Ip("::1").IsLoopback());
            Assert.True(Ip("0.0.0.0").IsEmpty());
            Assert.False(Ip("10.0.0.1").IsEmpty());
            // 256 does not fit in an octet, so the whole address is refused.
            Assert.Null(Ip("10.0.0.256"));
            Assert.Null(Ip("host"));
            Assert.Null(Ip(""));
        }

        [Fact]
        public void MacAddress_IgnoresSeparatorsKnowsSpecialAddressesAndRefusesBadInput()
        {
            // Colon, dot-grouped and dash forms in mixed case all parse to one value; ToString
            // gives twelve uppercase hex digits with no separators.
            Assert.Equal(Mac("00:1A:2b:3c:4d:5e"), Mac("001a.2b3c.4d5e"));
            Assert.Equal("001A2B3C4D5E", Mac("00-1a-2b-3c-4d-5e").ToString());
            Assert.False(Mac("001a2b3c4d5e").IsSpecial());
            Assert.True(Mac("ffffffffffff").IsBroadcast());
            // A first octet of 01 sets the IEEE 802 group (multicast) bit, and 02 sets the locally
            // administered bit.
            Assert.True(Mac("01005e000001").IsMulticast());
            Assert.True(Mac("02005e000001").IsLocal());
            Assert.True(MacAddress.Empty.IsEmpty() && MacAddress.Empty.IsSpecial());
            // Ten or fourteen hex digits are refused, and so is a non-hex 'g'; only exactly twelve
            // digits make an address.
            Assert.Null(Mac("001a2b3c4d"));
            Assert.Null(Mac("001a2b3c4d5e6f"));
            Assert.Null(Mac("001a2b3c4d5g"));
            Assert.Null(Mac(null));
        }

        [Fact]
        public void CidrMaskAndSubnet_RefuseMasksWithHolesAndMatchMembers()
        {
            Assert.Equal(24, CidrMask.Create("255.255.255.0").GetSubnetPrefixLength());
            Assert.Equal(0, CidrMask.Create("0.0.0.0").GetSubnetPrefixLength());
            // Masks whose one bits are not contiguous from the top are refused, as are an IPv6
            // mask and a bare prefix length.
            Assert.Null(CidrMask.Create("255.0.255.0"));
            Assert.Null(CidrMask.Create("255.255.255.1"));
            Assert.Null(CidrMask.Create("ffff::"));
            Assert.Null(CidrMask.Create("24"));

            var subnet = Subnet.Create(Ip("10.1.2.77"), CidrMask.Create("255.255.254.0"));
            Assert.Equal("10.1.2.0/23", subnet.ToString());
            Assert.True(subnet.ContainsIP(Ip("10.1.3.1")));
            Assert.False(subnet.ContainsIP(Ip("10.1.4.1")));
            Assert.Equal(subnet, Subnet.Create(Ip("10.1.3.200"), CidrMask.Create("255.255.254.0")));
            // Equality includes the mask: the same host under /24 is a different subnet.
            Assert.NotEqual(subnet, Subnet.Create(Ip("10.1.2.77"), CidrMask.Create("255.255.255.0")));
            Assert.True(Subnet.Create(Ip("10.1.2.77"), CidrMask.Create("0.0.0.0")).IsZero());
            // An IPv6 host with an IPv4 mask yields no subnet.
            Assert.Null(Subnet.Create(Ip("fe80::1"), CidrMask.Create("255.255.255.0")));
        }

        [Fact]
        public void StpBridgeId_NeedsSixteenHexDigitsAndComparesSevenBytes()
        {
            // Dots are dropped and the value is sixteen hex digits; GetMac returns the last
            // twelve.
            var id = StpBridgeID.Create("8000.001a.2b3c.4d5e");
            Assert.Equal("8000001A2B3C4D5E", id.ToString());
            Assert.Equal(Mac("001a2b3c4d5e"), id.GetMac());
            // CreateFrom7Bytes zeroes the last byte and Equals7Bytes ignores it: ...4D5E matches
            // ...4DFF, but a change in the leading digits (8001) does not match.
            Assert.Equal("8000001A2B3C4D00", id.CreateFrom7Bytes().ToString());
            Assert.True(id.Equals7Bytes(StpBridgeID.Create("8000001a2b3c4dff")));
            Assert.False(id.Equals7Bytes(StpBridgeID.Create("8001001a2b3c4d5e")));
            Assert.False(id.IsSpecial());
            // Empty, broadcast, multicast and local are judged on the MAC part; every case shares
            // the 8000 prefix.
            Assert.True(StpBridgeID.Create("8000000000000000").IsEmpty());
            Assert.True(StpBridgeID.Create("8000ffffffffffff").IsBroadcast());
            Assert.True(StpBridgeID.Create("800001005e000001").IsMulticast());
            Assert.True(StpBridgeID.Create("800002005e000001").IsLocal());
            // Fourteen or eighteen digits, a non-hex digit and null are all refused.
            Assert.Null(StpBridgeID.Create("8000001a2b3c4d"));
            Assert.Null(StpBridgeID.Create("8000001a2b3c4d5e00"));
            Assert.Null(StpBridgeID.Create("8000001a2b3c4d5g"));
            Assert.Null(StpBridgeID.Create(null));
        }

        [Fact]
        public void PortAndInterfaceNumbers_RefuseOutOfRangeOrBadInput()
        {
            // 0x8005 is expected to split into priority 32 and port 5; 0x10000 does not fit in
            // sixteen bits and is refused.
            var stpPort = StpPort.TryCreate(0x8005);
            Assert.Equal(32, stpPort.Priority);
            Assert.Equal(5, stpPort.Port);
            Assert.Null(StpPort.TryCreate(0x10000));
            // PortID accepts values up to 65535 from either a number or text, and the two forms
            // compare equal; 65536 and negative text are refused.
            Assert.Equal(65535, PortID.TryCreate("65535").Value);
            Assert.Equal(PortID.TryCreate(2000), PortID.TryCreate("2000"));
            Assert.Null(PortID.TryCreate(65536));
            Assert.Null(PortID.TryCreate("-1"));
            Assert.Equal(IfIndex.TryCreate(4096), IfIndex.TryCreate("4096"));
            // IfIndex, VlanID and PortStatus take only numeric text and refuse negatives; an
            // interface name such as Gi0/1 is not an index.
            Assert.Null(IfIndex.TryCreate("Gi0/1"));
            Assert.Null(IfIndex.TryCreate(-3));
            Assert.Equal(4094, VlanID.TryCreate("4094").Value);
            Assert.Null(VlanID.TryCreate("vlan1"));
            Assert.Null(VlanID.TryCreate(-1));
            Assert.Equal(PortStatus.TryCreate(25), PortStatus.TryCreate("25"));
            Assert.Null(PortStatus.TryCreate("up"));
            // IfName trims surrounding spaces and compares without regard to case; blank text is
            // refused.
            Assert.Equal(IfName.TryCreate("Gi0/1"), IfName.TryCreate(" gi0/1 "));
            Assert.Null(IfName.TryCreate(" "));
        }
    }
}
