/*
 * Holds the item being dragged between list rows, since the drag data itself carries only text.
 * The card and the modifier row set it under their own names; the drop targets read it back.
 */
using App.Model;

namespace App.Views
{
    public static class DragContext
    {
        public static object DraggedItem;

        public static Translation DraggedTranslation { set => DraggedItem = value; }

        public static Modifier DraggedModifier { set => DraggedItem = value; }

        public static object Gw => DraggedItem;
    }
}
