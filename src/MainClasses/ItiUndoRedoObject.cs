/*
 * Holds one undo/redo record: the kind of action, the number of the document it was done in, and
 * four lists of indices and drawing objects. The New lists describe the deleted or added object,
 * or the object after a change. The Assist lists hold the index and object before a change.
 * Dispose clears each list and sets its field to null, only once, guarded by the disposed flag.
 * After that, code that reads the public list fields gets null.
 */
using System;
using System.Collections.Generic;
using Itipro8.Objects;

namespace Itipro8.MainClasses
{
    /// <summary>
    /// Undo, Redoの内容を格納
    /// </summary>
    class ItiUndoRedoObject : IDisposable, ICloneable
    {
        /// <summary>
        /// このオブジェクトが破棄された場合に、true
        /// </summary>
        private bool disposed;

        /// <summary>
        /// 実施した、アクション内容
        /// </summary>
        private UndoRedoState _action;

        /// <summary>
        /// アクションを実行した、ドキュメント番号
        /// </summary>
        private int _docid;

        /// <summary>
        /// 実施した、アクション内容
        /// </summary>
        public UndoRedoState Action
        {
            get { return _action; }
            set { _action = value; }
        }

        /// <summary>
        /// アクションを実行した、ドキュメント番号
        /// </summary>
        public int DocID
        {
            get { return _docid; }
            set { _docid = value; }
        }
        
        /// <summary>
        /// アクションタイプ
        /// 　DELETE時は、削除したオブジェクトのIndex
        /// 　ADDED時は、追加したオブジェクトのIndex
        ///   CHANGE時は、変更した後のオブジェクトのIndex
        /// </summary>
        public List<int> _newIndexList = new List<int>();
        
        /// <summary>
        /// アクションタイプ 
        ///  DELETE・ADDED時は，操作対象となるオブジェクト
        ///   CHANGE時は、変更後のオブジェクト
        /// 
        /// これらは常に1つのオブジェクトのみ保持する。
        /// 複数の削除等は、ItiUndoRedoObjectに対して、直列に格納する
        /// </summary>
        public List<ItiDrawObject> _newObjList = new List<ItiDrawObject>();

        /// <summary>
        /// アクションタイプ
        ///  CHANGE時、変更前のIndex
        /// </summary>
        public List<int> _assistIndexList = new List<int>();
        
        /// <summary>
        /// アクションタイプ
        ///  CHANGE時、変更前のオブジェクト
        /// </summary>
        public List<ItiDrawObject> _assistObjList = new List<ItiDrawObject>();
        
        /// <summary>
        /// Dispose clears this list and sets it to null along with the other four lists; nothing
        /// else in this class reads or fills it.
        /// </summary>
        public List<ItiDrawObject> _redo_objects = new List<ItiDrawObject>();

        /// <summary>
        /// A new record starts as a Change action with empty lists; callers set Action for a delete
        /// or add.
        /// </summary>
        public ItiUndoRedoObject()
        {
            disposed = false;
            _action = UndoRedoState.Change;
        }

        #region IDisposable メンバ
        
        /// <summary>
        /// Runs the cleanup with disposing set to true, then tells the garbage collector not to
        /// finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes any second call do nothing. Each list is cleared before its
        /// field is set to null, so any other holder of the same list reference also sees it empty.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed)
            {
                if (_newIndexList != null)
                {
                    _newIndexList.Clear();
                }
                _newIndexList = null;

                if (_newObjList != null)
                {
                    _newObjList.Clear();
                }
                _newObjList = null;

                if (_assistIndexList != null)
                {
                    _assistIndexList.Clear();
                }
                _assistIndexList = null;

                if (_assistObjList != null)
                {
                    _assistObjList.Clear();
                }
                _assistObjList = null;

                if (_redo_objects != null)
                {
                    _redo_objects.Clear();
                }
                _redo_objects = null;

                disposed = true;
            }
        }

        public virtual object Clone()
        {
            return null;
        }

        #endregion

    }
}
