/*
 * Names the IGMP message type codes for membership queries, version 1 to 3 reports and leave.
 */
namespace Calrevel.Network
{
    public enum IgmpType
    {
        MembershipQuery = 0x11,
        MembershipReportv1 = 0x12,
        MembershipReportv2 = 0x16,
        MembershipReportv3 = 0x22,
        MembershipLeave = 0x17
    }
}
