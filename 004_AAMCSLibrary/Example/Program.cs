using System;
using AAMCSLibrary;
using Microsoft.Win32;

namespace AAMCSLibrary.Example
{
    /// <summary>
    /// Example of the library: posts a JSON body through the registry relay of Func.AAMttpPost.
    /// Usage: AAMCSLibrary.Example.exe URL JSON
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: AAMCSLibrary.Example.exe URL JSON");
                return 1;
            }

            ModifyRegistry reg = new ModifyRegistry();
            // AAMttpPost reads its request from AHP0 (URL) and AHP1 (body).
            reg.Write("AHP0", args[0], RegistryValueKind.String);
            reg.Write("AHP1", args[1], RegistryValueKind.String);

            HttpThreadData htd = new HttpThreadData();
            Func.AAMttpPost(htd).Wait();

            Console.WriteLine("AHP0={0}", reg.Read("AHP0", ""));
            Console.WriteLine("AHP1={0}", reg.Read("AHP1", ""));
            Console.WriteLine("AHP={0}", reg.DwordRead("AHP", 0));
            Console.WriteLine("bFinish={0}", htd.bFinish);
            return 0;
        }
    }
}
