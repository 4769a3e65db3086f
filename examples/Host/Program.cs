// Example host: does the game's part for SelfRadio.Main. Run it in the game folder; it ticks the
// script about 30 times a second and takes one typed line a tick: a GTA.Control name is pressed
// for the next tick, a Keys name (such as J) goes to the key handler.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA;

class Program
{
    static void Main()
    {
        var script = new SelfRadio.Main();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line.Trim());
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        string[] printed = new string[0];
        while (!lines.IsCompleted)
        {
            string line;
            GTA.Control control;
            Keys key;
            if (lines.TryTake(out line))
            {
                if (Enum.TryParse(line, out control))
                    Game.Press(control);
                else if (Enum.TryParse(line, out key))
                    script.DoKeyDown(key);
            }
            script.DoTick();
            if (!UI.Frame.SequenceEqual(printed))
            {
                printed = UI.Frame.ToArray();
                foreach (string drawn in printed)
                    Console.WriteLine(drawn);
                Console.WriteLine("--");
            }
            Thread.Sleep(33);
        }
    }
}
