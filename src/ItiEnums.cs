/*
 * Declares the enums the editor shares: creation modes, resize handles, shape kinds, text-field
 * input modes, text editor states and undo action kinds.
 */
namespace Itipro8
{
    /// <summary>
    /// ツールストリップで選ぶ作成モード
    /// </summary>
    public enum ItiEnumCreateOption
    {
        /// <summary>
        /// The default mode, in which presses select objects instead of creating them.
        /// </summary>
        select,
        createText,
        createImage,
        createShap,
        createRectSet,
        createTableLinker,
        createLabelTable,
        createRecogRegion,
        createChecker
    }

    /// <summary>
    /// つかんでいるサイズ変更ハンドル
    /// </summary>
    public enum ItiEnumResize
    {
        /// <summary>
        /// No handle is grabbed.
        /// </summary>
        none,
        /// <summary>
        /// ItiObjectView loops from topLeft through left to visit all eight handles, so these
        /// members must stay contiguous and in this order.
        /// </summary>
        topLeft,
        top,
        topRight,
        right,
        bottomRight,
        bottom,
        bottomLeft,
        left
    }

    /// <summary>
    /// 図形の種類
    /// </summary>
    public enum ItiKindShape
    {
        /// <summary>
        /// none is 0 and line is 1, and the members after them take 2 onward. ItiObjectView casts a
        /// stored integer setting to this type.
        /// </summary>
        none = 0,
        line = 1,
        check1,
        check2,
        rectangle,
        roundRect,
        ellipse,
        polygon
    }

    /// <summary>
    /// 文字欄の入力モード
    /// </summary>
    public enum ItiRectTextMode
    {
        Text,
        Number,
        Formula,
        Date
    }

    /// <summary>
    /// 文字入力エディタの状態
    /// </summary>
    public enum EDITOR_STATE
    {
        INACTIVE,
        CANDIDATING
    }

    /// <summary>
    /// Undo・Redoのアクション種類
    /// </summary>
    public enum UndoRedoState
    {
        Change,
        Added,
        Delete
    }
}
