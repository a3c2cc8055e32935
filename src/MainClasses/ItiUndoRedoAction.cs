/*
 * Records edits as snapshots of the document's object list and restores them for undo and redo.
 * Add clones a range of objects before a change and clears the redo list. Undo stores a clone of
 * the whole current list in the step, rebuilds the list from the objects before the recorded start
 * plus clones of the snapshot, and moves the step to the redo list. Redo puts a clone of that
 * stored list back. Both lists are static, so there is one history for the process, and Reset must
 * be called when a different document is loaded.
 */
using System;
using System.Collections.Generic;
using Itipro8.Objects;

namespace Itipro8.MainClasses
{
    /// <summary>
    /// Undo・Redoの手順を記録し、再生する
    /// </summary>
    internal static class ItiUndoRedoAction
    {
        /// <summary>
        /// Newest step is last. Each step owns its snapshots and is disposed when discarded.
        /// </summary>
        public static List<ItiUndoRedoObject> m_listUndo = new List<ItiUndoRedoObject>();
        public static List<ItiUndoRedoObject> m_listRedo = new List<ItiUndoRedoObject>();

        public static bool CanUndo { get { return m_listUndo.Count > 0; } }
        public static bool CanRedo { get { return m_listRedo.Count > 0; } }

        /// <summary>
        /// ドキュメントのオブジェクト from から to の手前までの複製を1手順として記録する
        /// </summary>
        public static void Add(ItiDocument doc, int from, int to)
        {
            ItiUndoRedoObject step = new ItiUndoRedoObject();
            step.Action = UndoRedoState.Change;
            // Clamps the end, so Add(doc, 0, int.MaxValue) with 5 objects records indices 0 to 4,
            // the whole list.
            to = Math.Min(to, doc.m_listObjects.Count);
            for (int i = from; i < to; i++)
            {
                step._assistIndexList.Add(i);
            }
            step._assistObjList.AddRange(CloneObjects(doc.m_listObjects.GetRange(from, Math.Max(0, to - from))));
            m_listUndo.Add(step);
            // A new edit makes the undone steps unreachable, so they are disposed.
            Clear(m_listRedo);
        }

        /// <summary>
        /// 最後の手順の前の状態に戻す
        /// </summary>
        public static bool Undo(ItiDocument doc)
        {
            if (!CanUndo)
                return false;
            ItiUndoRedoObject step = m_listUndo[m_listUndo.Count - 1];
            m_listUndo.RemoveAt(m_listUndo.Count - 1);
            // Saved before the list is replaced, so Redo can return to exactly this state.
            step._redo_objects = CloneObjects(doc.m_listObjects);
            // Objects before the first recorded index are kept as they are, and everything from
            // that index on is replaced by the snapshot. For example, a step recorded with
            // Add(doc, 2, 4) keeps current objects 0 and 1 and then appends clones of the saved
            // objects 2 and 3.
            int from = step._assistIndexList.Count > 0 ? step._assistIndexList[0] : 0;
            List<ItiDrawObject> restored = doc.m_listObjects.GetRange(0, Math.Min(from, doc.m_listObjects.Count));
            // Clones again rather than inserting the snapshot itself, so the step stays unchanged
            // if it is redone and undone again.
            restored.AddRange(CloneObjects(step._assistObjList));
            Replace(doc, restored);
            m_listRedo.Add(step);
            return true;
        }

        /// <summary>
        /// 元に戻した手順をやり直す
        /// </summary>
        public static bool Redo(ItiDocument doc)
        {
            if (!CanRedo)
                return false;
            ItiUndoRedoObject step = m_listRedo[m_listRedo.Count - 1];
            m_listRedo.RemoveAt(m_listRedo.Count - 1);
            // Cloned for the same reason, so the stored state can be reused by a later Undo.
            Replace(doc, CloneObjects(step._redo_objects));
            m_listUndo.Add(step);
            return true;
        }

        /// <summary>
        /// 全手順を破棄する（ドキュメントを開き直した場合）
        /// </summary>
        public static void Reset()
        {
            Clear(m_listUndo);
            Clear(m_listRedo);
        }

        private static void Clear(List<ItiUndoRedoObject> list)
        {
            foreach (ItiUndoRedoObject step in list)
            {
                step.Dispose();
            }
            list.Clear();
        }

        /// <summary>
        /// Swaps the contents in place, so code holding the list reference sees the new objects.
        /// Label tables are relinked because the objects are new instances.
        /// </summary>
        private static void Replace(ItiDocument doc, List<ItiDrawObject> objects)
        {
            doc.m_listObjects.Clear();
            doc.m_listObjects.AddRange(objects);
            doc.RelinkLabelTables();
            doc.IsModified = true;
        }

        /// <summary>
        /// Indexを保ったまま複製する
        /// </summary>
        private static List<ItiDrawObject> CloneObjects(List<ItiDrawObject> objects)
        {
            // Sets the flag that keeps Clone from assigning new indices, and afterwards puts back
            // whatever value it had before, so nested or outside settings are not lost.
            bool bKeep = ItiApp.bNoIncreaseIndex;
            ItiApp.bNoIncreaseIndex = true;
            List<ItiDrawObject> clones = new List<ItiDrawObject>();
            foreach (ItiDrawObject obj in objects)
            {
                clones.Add(obj.Clone() as ItiDrawObject);
            }
            ItiApp.bNoIncreaseIndex = bKeep;
            return clones;
        }
    }
}
