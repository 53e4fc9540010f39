// Stand-in for the Unity player executable: starts the game assembly as the engine would.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Dorvoria: the start is not written yet.");
            return 0;
        }
    }
}
