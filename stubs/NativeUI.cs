// Small working replacement of the NativeUI menu library, written from its callers. It keeps the
// menu's state and input for real; drawing goes to GTA.UI.Frame as one text line a draw.
using System.Collections.Generic;
using System.Drawing;
using GTA;

namespace NativeUI
{
    public class UIResRectangle
    {
        private readonly Point position;
        private readonly Size size;
        private readonly Color color;

        public UIResRectangle(Point position, Size size, Color color)
        {
            this.position = position;
            this.size = size;
            this.color = color;
        }

        public void Draw()
        {
            UI.Frame.Add("rect " + position.X + "," + position.Y + " " + size.Width + "x" + size.Height + " " + color.Name);
        }
    }

    public class UIResText
    {
        public enum Alignment { Left, Right }

        private readonly string caption;
        private readonly Point position;

        /// <summary>
        /// Scale, color, font and alignment are ignored in this stub, and Draw only records a text
        /// line; NativeUI draws the text on screen with them.
        /// </summary>
        public UIResText(string caption, Point position, float scale, Color color, GTA.Font font, Alignment justify)
        {
            this.caption = caption;
            this.position = position;
        }

        public void Draw()
        {
            UI.Frame.Add("text " + position.X + "," + position.Y + " " + caption);
        }
    }

    public class Sprite
    {
        private readonly string textureDict, textureName;
        private readonly Point position;
        private readonly Size size;

        public Sprite(string textureDict, string textureName, Point position, Size size, float heading, Color color)
        {
            this.textureDict = textureDict;
            this.textureName = textureName;
            this.position = position;
            this.size = size;
        }

        public void Draw()
        {
            UI.Frame.Add("sprite " + textureDict + "/" + textureName + " " + position.X + "," + position.Y + " " + size.Width + "x" + size.Height);
        }
    }

    public class UIMenuItem
    {
        public enum BadgeStyle { None, NeedDrop }

        public string Text { get; set; }

        internal BadgeStyle RightBadge;

        public UIMenuItem(string text) { Text = text; }

        public void SetRightBadge(BadgeStyle badge) { RightBadge = badge; }
    }

    public class InstructionalButton
    {
        internal readonly string Caption;

        public InstructionalButton(GTA.Control control, string text) { Caption = control + ": " + text; }
    }

    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public delegate void MenuCloseEvent(UIMenu sender);

    public class UIMenu
    {
        public List<UIMenuItem> MenuItems = new List<UIMenuItem>();
        public bool Visible { get; set; }
        public event ItemSelectEvent OnItemSelect;
        public event MenuCloseEvent OnMenuClose;

        private readonly string subtitle;
        private readonly Point offset;
        private readonly List<InstructionalButton> buttons = new List<InstructionalButton>();
        private UIResRectangle banner;
        private int widthOffset;
        private int selection;

        /// <summary>
        /// The title is dropped in this stub and never drawn.
        /// </summary>
        public UIMenu(string title, string subtitle, Point offset)
        {
            this.subtitle = subtitle;
            this.offset = offset;
        }

        public int CurrentSelection
        {
            get { return selection; }
            set { selection = MenuItems.Count == 0 ? 0 : (value % MenuItems.Count + MenuItems.Count) % MenuItems.Count; }
        }

        public void AddItem(UIMenuItem item) { MenuItems.Add(item); }
        public void AddInstructionalButton(InstructionalButton button) { buttons.Add(button); }
        public void SetMenuWidthOffset(int widthOffset) { this.widthOffset = widthOffset; }
        public void SetBannerType(UIResRectangle banner) { this.banner = banner; }
        public void RefreshIndex() { selection = 0; }

        /// <summary>
        /// Gives a fixed 1920 by 1080 in this stub, whereas NativeUI works the size out from the
        /// game's current aspect ratio.
        /// </summary>
        public static SizeF GetScreenResolutionMantainRatio() { return new SizeF(1920, 1080); }
        /// <summary>
        /// Always the top-left corner in this stub; NativeUI derives the bounds from the game's
        /// safe zone setting.
        /// </summary>
        public static Point GetSafezoneBounds() { return new Point(0, 0); }

        internal void Process()
        {
            if (Game.IsControlJustPressed(0, GTA.Control.FrontendUp)) CurrentSelection--;
            if (Game.IsControlJustPressed(0, GTA.Control.FrontendDown)) CurrentSelection++;
            if (Game.IsControlJustPressed(0, GTA.Control.FrontendAccept) && MenuItems.Count > 0)
                OnItemSelect?.Invoke(this, MenuItems[selection], selection);
            if (Game.IsControlJustPressed(0, GTA.Control.FrontendCancel))
            {
                Visible = false;
                OnMenuClose?.Invoke(this);
                return;
            }
            // One 38 px row a line, 431 + widthOffset px wide, below the banner.
            int y = offset.Y + 107;
            banner?.Draw();
            new UIResText(subtitle, new Point(offset.X + 8, y), 0.35f, Color.White, GTA.Font.ChaletLondon, UIResText.Alignment.Left).Draw();
            for (int i = 0; i < MenuItems.Count; i++)
            {
                string line = (i == selection ? "> " : "") + MenuItems[i].Text + (MenuItems[i].RightBadge == UIMenuItem.BadgeStyle.NeedDrop ? " [NeedDrop]" : "");
                new UIResText(line, new Point(offset.X + 8, y + 38 * (i + 1)), 0.35f, Color.White, GTA.Font.ChaletLondon, UIResText.Alignment.Left).Draw();
            }
            for (int i = 0; i < buttons.Count; i++)
                new UIResText(buttons[i].Caption, new Point(offset.X + 431 + widthOffset, y + 38 * (MenuItems.Count + 1 + i)), 0.35f, Color.White, GTA.Font.ChaletLondon, UIResText.Alignment.Right).Draw();
        }
    }

    public class MenuPool
    {
        private readonly List<UIMenu> menus = new List<UIMenu>();

        public void Add(UIMenu menu) { menus.Add(menu); }

        // Handles the input of each visible menu, then draws it.
        public void ProcessMenus()
        {
            foreach (UIMenu menu in menus)
                if (menu.Visible)
                    menu.Process();
        }
    }
}
