/*
 * Holds IP and MAC addresses as bytes and strings, with two names.
 */
namespace Firmware_Update_Tool
{
    struct IPAddressInfo
    {
        public byte[] ipaddr;
        public byte[] macaddr;
        public string name;
        public string ipaddrStr;
        public string macaddrStr;
        public string ConnectionName;
    }
}
