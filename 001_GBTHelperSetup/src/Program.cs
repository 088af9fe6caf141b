using System;

namespace GBTHelper.Setup
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
