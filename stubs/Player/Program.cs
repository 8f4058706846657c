// The start: a console program that plays Unity's part (DESIGN.md, "The start"). First shell; the engine helper completes it.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Player: no scenes are registered yet.");
            return 0;
        }
    }
}
