// Stand-in for FlashMagicARMCortexEthernet.dll, the Ethernet link through which FM.EXE reaches the
// board: a plain stand-in for an LPC1778 in ISP mode, not a network driver. It sends no traffic;
// the board answers at its MAC address at any IP, and its 512 KB flash (sectors 0-15 of 4 KB,
// 16-29 of 32 KB) is kept in one file, so it keeps its firmware between runs. That file's path is
// the setting LPC1778_FLASH (an environment variable), by default lpc1778_flash.bin in the temp folder.
using System;
using System.IO;
using System.Net;

namespace FlashMagicARMCortexEthernet
{
    public class EthernetLink
    {
        public const string BoardMac = "0c-1d-12-e0-1f-10";
        public const int FlashSize = 0x80000;

        private readonly string flashFile;
        private readonly byte[] flash;

        private EthernetLink(string flashFile)
        {
            this.flashFile = flashFile;
            if (File.Exists(flashFile))
            {
                flash = File.ReadAllBytes(flashFile);
            }
            else
            {
                flash = new byte[FlashSize];
                for (int i = 0; i < FlashSize; i++) flash[i] = 0xFF;
            }
        }

        // The board at ip and mac, or null when nothing answers there
        public static EthernetLink Connect(string ip, string mac)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ip, out address) || !string.Equals(mac, BoardMac, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string flashFile = Environment.GetEnvironmentVariable("LPC1778_FLASH");
            return new EthernetLink(string.IsNullOrEmpty(flashFile) ? Path.Combine(Path.GetTempPath(), "lpc1778_flash.bin") : flashFile);
        }

        public static int Sector(int address)
        {
            return address < 0x10000 ? address >> 12 : 16 + ((address - 0x10000) >> 15);
        }

        public void EraseSector(int sector)
        {
            int start = sector < 16 ? sector << 12 : 0x10000 + ((sector - 16) << 15);
            int end = start + (sector < 16 ? 0x1000 : 0x8000);
            for (int i = start; i < end; i++) flash[i] = 0xFF;
        }

        // Programming only clears bits, as on the chip: what is not erased first reads back wrong
        public void Write(int address, byte[] data)
        {
            for (int i = 0; i < data.Length; i++) flash[address + i] &= data[i];
        }

        public byte[] Read(int address, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(flash, address, data, 0, count);
            return data;
        }

        public void Save()
        {
            File.WriteAllBytes(flashFile, flash);
        }
    }
}
