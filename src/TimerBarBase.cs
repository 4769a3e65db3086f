/*
 * Draws labelled bars in the lower-right corner of the screen, inside the safe zone, and stacks
 * them upward. TimerBarPool keeps one static list of bars and gives each bar an interval of its
 * list position times ten. The base class draws the label and a dark background sprite. Each
 * subclass calls base.Draw first and then draws its value text or filled bar on top. Every call
 * builds new text, sprite and rectangle objects and draws them once.
 */
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.Native;
using NativeUI;

namespace SelfRadio
{
    public abstract class TimerBarBase
    {
        public string Label { get; set; }

        public TimerBarBase(string label)
        {
            this.Label = label;
        }

        public virtual void Draw(int interval)
        {
            //Creates text label, standardized on all timer-like menu items
            SizeF res = UIMenu.GetScreenResolutionMantainRatio();
            var safe = UIMenu.GetSafezoneBounds();
            // The interval moves everything up by 4 pixels per unit. For interval 10, the label
            // sits 90 + 40 = 130 pixels above the safe-zone bottom.
            new UIResText(this.Label, new Point((int)res.Width - safe.X - 180, (int)res.Height - safe.Y - (90 + (4 * interval))), 0.3f, Color.White, GTA.Font.ChaletLondon, UIResText.Alignment.Right).Draw();
            new Sprite("timerbars", "all_black_bg", new Point((int) res.Width - safe.X - 248, (int)res.Height - safe.Y - (100 + (4 * interval))), new Size(250, 37), 0f, Color.FromArgb(180, 255, 255, 255)).Draw();
        }
    }

    public class TextTimerBar : TimerBarBase
    {
        public string Text { get; set; }

        public TextTimerBar(string label, string text) : base(label) { this.Text = text; }

        public override void Draw(int interval)
        {
            SizeF res = UIMenu.GetScreenResolutionMantainRatio();
            var safe = UIMenu.GetSafezoneBounds();
            base.Draw(interval);
            new UIResText(this.Text, new Point((int)res.Width - safe.X - 20, (int)res.Height - safe.Y - (102 + (4 * interval))), 0.5f, Color.White, GTA.Font.ChaletLondon, UIResText.Alignment.Right).Draw();
        }
    }

    public class BarTimerBar : TimerBarBase
    {
        public string Text { get; set; }
        public float Percentage { get; set; }

        public BarTimerBar(string label) : base(label) { }

        public override void Draw(int interval)
        {
            SizeF res = UIMenu.GetScreenResolutionMantainRatio();
            var safe = UIMenu.GetSafezoneBounds();
            base.Draw(interval);

            // The bar starts 160 pixels in from the right edge, level with the label drawn by the
            // base class.
            Point startPoint = new Point((int)res.Width - safe.X - 160, (int)res.Height - safe.Y - (88 + (4 * interval)));

            new UIResRectangle(startPoint, new Size(150, 15), Color.Gray).Draw();
            // White fill over the 150-pixel gray track. A Percentage of 0.4 gives a fill 60 pixels
            // wide.
            new UIResRectangle(startPoint, new Size((int)(150 * this.Percentage), 15), Color.White).Draw();
        }
    }

    // Holds the timer bars and draws them stacked on each tick.
    public static class TimerBarPool
    {
        private static List<TimerBarBase> _bars = new List<TimerBarBase>();
        public static void Add(TimerBarBase timer) { _bars.Add(timer); }
        public static void Remove(TimerBarBase timer) { _bars.Remove(timer); }
        public static void Draw()
        {
            // The second bar (j = 1) gets interval 10, which lifts it 40 pixels above the first.
            for (int j = 0; j < _bars.Count; j++)
            {
                _bars[j].Draw(j * 10);
            }
        }
    }
}
