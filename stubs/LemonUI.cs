// Stand-in for LemonUI, not the library itself: the menu members that the script calls, worked
// from the stand-in host's controls as a player would; a visible menu's title and items are
// recorded in the host's Shown list.
using System;
using System.Collections.Generic;
using GTA;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        readonly List<NativeMenu> menus = new List<NativeMenu>();

        public void Add(NativeMenu menu) => menus.Add(menu);

        public void Process()
        {
            foreach (NativeMenu menu in menus)
                if (menu.Visible)
                    menu.Process();
        }
    }
}

namespace LemonUI.Menus
{
    public class NativeItem
    {
        public string Title;
        public event EventHandler Activated;

        public NativeItem(string title)
        {
            Title = title;
        }

        internal virtual string Text => Title;

        internal virtual void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NativeCheckboxItem : NativeItem
    {
        bool check;
        public event EventHandler CheckboxChanged;

        public NativeCheckboxItem(string title, bool check) : base(title)
        {
            this.check = check;
        }

        public bool Checked
        {
            get => check;
            set
            {
                if (check == value)
                    return;
                check = value;
                CheckboxChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => Title + (check ? " [x]" : " [ ]");

        internal override void Activate()
        {
            Checked = !Checked;
            base.Activate();
        }
    }

    public class NativeMenu
    {
        readonly List<NativeItem> items = new List<NativeItem>();
        public string Title;
        public bool Visible;
        public int SelectedIndex;

        public NativeMenu(string title, string subtitle)
        {
            // The subtitle is dropped here. LemonUI's NativeMenu keeps it as Subtitle and draws it
            // below the banner.
            Title = title;
        }

        public void Add(NativeItem item) => items.Add(item);

        public void Clear()
        {
            items.Clear();
            SelectedIndex = 0;
        }

        internal void Process()
        {
            if (Game.IsControlJustPressed(Control.FrontendCancel))
                Visible = false;
            else if (items.Count > 0)
            {
                if (Game.IsControlJustPressed(Control.FrontendUp))
                    SelectedIndex = (SelectedIndex + items.Count - 1) % items.Count;
                if (Game.IsControlJustPressed(Control.FrontendDown))
                    SelectedIndex = (SelectedIndex + 1) % items.Count;
                if (Game.IsControlJustPressed(Control.FrontendAccept))
                    items[SelectedIndex].Activate();
            }
            if (!Visible)
                return;
            Host.Drawing.Add("menu " + Title);
            for (int i = 0; i < items.Count; i++)
                Host.Drawing.Add((i == SelectedIndex ? "> " : "  ") + items[i].Text);
        }
    }
}
