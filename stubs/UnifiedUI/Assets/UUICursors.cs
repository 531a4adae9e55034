// Stand-in for UnifiedUI.Assets.UUICursors: the cursors of the picking and drawing tools; the art is not here, so each is the nearest system cursor.
using System.Windows.Input;

namespace UnifiedUI.Assets
{
    public static class UUICursors
    {
        public static Cursor PickLasso => Cursors.Cross;
        public static Cursor PickLassoPlus => Cursors.Cross;
        public static Cursor PickLassoMinus => Cursors.Cross;
        public static Cursor ToolBrush => Cursors.Pen;
        public static Cursor ToolEraser => Cursors.Cross;
    }
}
