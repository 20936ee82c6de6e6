// Stand-in for irazl.exe, the firmware packer that the tool starts from C:\fwtemp (Call_Izari):
//   irazl 1 <file.hex or file.bin>   packs the file into <file>.fw beside it, prints CompressOK
//   irazl 2 <file.fw>                unpacks it into C:\fwtemp\firmware.hex, prints UnCompressOK
// A .fw file is the firmware compressed with GZip. On an error it prints what went wrong.
using System;
using System.IO;
using System.IO.Compression;

namespace irazl
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                string filename = args[1];
                if (args[0] == "1")
                {
                    using (FileStream input = File.OpenRead(filename))
                    using (GZipStream output = new GZipStream(File.Create(Path.ChangeExtension(filename, ".fw")), CompressionMode.Compress))
                    {
                        input.CopyTo(output);
                    }
                    Console.WriteLine("CompressOK");
                }
                else if (args[0] == "2")
                {
                    using (GZipStream input = new GZipStream(File.OpenRead(filename), CompressionMode.Decompress))
                    using (FileStream output = File.Create(@"C:\fwtemp\firmware.hex"))
                    {
                        input.CopyTo(output);
                    }
                    Console.WriteLine("UnCompressOK");
                }
                else
                {
                    Console.WriteLine("Unknown type: " + args[0]);
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }
    }
}
