// Stand-in for AsIoIns.exe, the board vendor's installer of its AsIo I/O driver. No driver is
// installed here: it reports the install and leaves AsIoIns.done in its working folder.
using System;
using System.IO;

namespace AsIoInsStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            File.WriteAllText("AsIoIns.done", DateTime.Now.ToString("s"));
            Console.WriteLine("AsIo driver installed");
        }
    }
}
