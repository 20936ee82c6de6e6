// Stand-in for FM.EXE, the flash programmer's command line that the tool starts from C:\fwtemp
// (StartUpdateFW), with one of the three operations the tool asks for:
//   FM ETHERNET(<ip>, <mac>, <udp delay>) DEVICE(LPC1778ETH, 0, 0) ERASEUSED(<hex file>, PROTECTISP)
//   FM ETHERNET(...) DEVICE(...) HEXFILE(<hex file>, NOCHECKSUMS, NOFILL, PROTECTISP)
//   FM ETHERNET(...) DEVICE(...) VERIFY(<hex file>, NOCHECKSUMS)
// It reads the Intel HEX file and reaches the board through FlashMagicARMCortexEthernet.dll. It
// prints one line a step, which the tool reads as it comes: a line holding "invalid" for a bad
// command line or hex file, one holding "failed" when the board does not answer or does not verify.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FlashMagicARMCortexEthernet;

namespace FM
{
    static class Program
    {
        static int Main(string[] args)
        {
            string commandline = string.Join(" ", args);
            Dictionary<string, string[]> commands = new Dictionary<string, string[]>();
            foreach (Match m in Regex.Matches(commandline, @"(\w+)\(([^)]*)\)"))
            {
                commands[m.Groups[1].Value.ToUpperInvariant()] = m.Groups[2].Value.Split(',').Select(s => s.Trim()).ToArray();
            }
            string operation = new[] { "ERASEUSED", "HEXFILE", "VERIFY" }.FirstOrDefault(commands.ContainsKey);
            string[] ethernet, device;
            int udpdelay;
            if (!commands.TryGetValue("ETHERNET", out ethernet) || ethernet.Length != 3 || !int.TryParse(ethernet[2], out udpdelay)
                || !commands.TryGetValue("DEVICE", out device) || device[0] != "LPC1778ETH" || operation == null)
            {
                Console.WriteLine("Command line invalid: " + commandline);
                return 1;
            }

            try
            {
                List<KeyValuePair<int, byte[]>> records = ReadHexFile(commands[operation][0]);
                EthernetLink board = EthernetLink.Connect(ethernet[0], ethernet[1]);
                if (board == null)
                {
                    Console.WriteLine("Connection to " + ethernet[0] + " failed");
                    return 1;
                }
                Console.WriteLine("Device selected");

                if (operation == "ERASEUSED")
                {
                    // A record is at most 255 bytes, so its first and last byte name every sector it touches
                    foreach (int sector in records.SelectMany(r => new[] { EthernetLink.Sector(r.Key), EthernetLink.Sector(r.Key + r.Value.Length - 1) }).Distinct())
                    {
                        board.EraseSector(sector);
                    }
                    board.Save();
                    Console.WriteLine("Erase complete");
                }
                else if (operation == "HEXFILE")
                {
                    foreach (KeyValuePair<int, byte[]> record in records)
                    {
                        board.Write(record.Key, record.Value);
                    }
                    board.Save();
                    Console.WriteLine("Hex file programming complete");
                }
                else
                {
                    foreach (KeyValuePair<int, byte[]> record in records)
                    {
                        if (!board.Read(record.Key, record.Value.Length).SequenceEqual(record.Value))
                        {
                            Console.WriteLine("Verify failed at 0x" + record.Key.ToString("X8"));
                            return 1;
                        }
                    }
                    Console.WriteLine("Verify passed");
                }
                return 0;
            }
            catch (FormatException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Operation failed: " + ex.Message);
                return 1;
            }
        }

        // The data records of an Intel HEX file, as (address, data)
        static List<KeyValuePair<int, byte[]>> ReadHexFile(string filename)
        {
            List<KeyValuePair<int, byte[]>> records = new List<KeyValuePair<int, byte[]>>();
            int baseaddress = 0, linenumber = 0;
            foreach (string line in File.ReadLines(filename))
            {
                linenumber++;
                string text = line.Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                if (!Regex.IsMatch(text, "^:([0-9A-Fa-f]{2}){5,}$"))
                {
                    throw new FormatException("Hex file line " + linenumber + " invalid");
                }
                byte[] record = Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(1 + 2 * i, 2), 16)).ToArray();
                byte[] data = record.Skip(4).Take(record[0]).ToArray();
                if (record.Length != record[0] + 5 || record.Sum(b => b) % 256 != 0)
                {
                    throw new FormatException("Hex file line " + linenumber + " length or checksum invalid");
                }
                switch (record[3])
                {
                    case 0: // data
                        int address = baseaddress + (record[1] << 8 | record[2]);
                        if (address < 0 || address + data.Length > EthernetLink.FlashSize)
                        {
                            throw new FormatException("Hex file line " + linenumber + " address invalid for LPC1778");
                        }
                        if (data.Length > 0)
                        {
                            records.Add(new KeyValuePair<int, byte[]>(address, data));
                        }
                        break;
                    case 1: // end of file
                        return records;
                    case 2: // extended segment address
                    case 4: // extended linear address
                        if (data.Length != 2)
                        {
                            throw new FormatException("Hex file line " + linenumber + " address record invalid");
                        }
                        baseaddress = (data[0] << 8 | data[1]) << (record[3] == 2 ? 4 : 16);
                        break;
                    case 3: // start segment address
                    case 5: // start linear address
                        break;
                    default:
                        throw new FormatException("Hex file line " + linenumber + " record type invalid");
                }
            }
            throw new FormatException("Hex file end record missing: file invalid");
        }
    }
}
