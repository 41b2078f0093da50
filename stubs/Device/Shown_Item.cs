// Stand-in for the phone's touch screen: one numbered thing on the shown screen that the user can
// use (tap, type into, toggle, pick from), and what it belongs to.
namespace Device
{
    internal enum Item_Kind
    {
        Button,
        Tap,
        Toolbar,
        List_Item,
        Collection_Item,
        Entry,
        Editor,
        Search,
        Switch,
        Picker,
        Date,
        Time,
        Web,
        Web_Link,
        Dialog_Button
    }

    internal sealed class Shown_Item
    {
        public Shown_Item(Item_Kind kind, object target)
        {
            Kind = kind;
            Target = target;
        }

        public Item_Kind Kind { get; }

        /// <summary>The element (view, toolbar item, cell, alert) the item stands for.</summary>
        public object Target { get; }

        /// <summary>The list (ListView, CollectionView) of a list item.</summary>
        public object Owner { get; set; }

        /// <summary>The bound item of a list item; the address of a link in a web view.</summary>
        public object Data { get; set; }

        /// <summary>Group index of a grouped ListView item, else -1.</summary>
        public int Group { get; set; } = -1;

        /// <summary>Index of a ListView item (in its group).</summary>
        public int Index { get; set; }

        /// <summary>The answer a dialog button gives.</summary>
        public bool Accept { get; set; }
    }
}
