using System;
using DALMELIO.Model.ISDK;
using DALMELIO.Model.OtherSDK;

namespace DALMELIO.Example
{
    /// <summary>
    /// Does the host program's part: opens the keyboard on the port the settings name, hands it a
    /// camera encoder and lets it run until Enter.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MIKeyboardControl keyboard = new MKeyboardControl();
            keyboard.RelationEncoder = new MCameraEncoder();
            Console.WriteLine("Keyboard control running; press Enter to stop.");
            Console.ReadLine();
            keyboard.Dispose();
        }
    }
}
