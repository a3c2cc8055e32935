/*
 * Holds member objects and treats them as one drawable whose region is the union of the members'
 * normalized regions. Setting the region maps every member proportionally from the old union to
 * the new rectangle. Drawing, EndResize and Clone pass through to each member.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// グループ。メンバーはグループの中だけにあり、ドキュメントのリストにはグループが入る。
    /// </summary>
    [Serializable]
    public class ItiGroup : ItiDrawObject
    {
        public List<ItiDrawObject> m_listGroupObject = new List<ItiDrawObject>();

        public ItiGroup()
        {
        }

        public ItiGroup(IEnumerable<ItiDrawObject> members)
        {
            foreach (ItiDrawObject obj in members)
            {
                obj.m_bIsGroupMember = true;
                obj.m_itiGroupParent = this;
                m_listGroupObject.Add(obj);
            }
        }

        /// <summary>
        /// メンバーを囲む領域。設定すると、メンバーを同じ割合で移動・拡大する。
        /// </summary>
        public override RectangleF Region
        {
            get
            {
                if (m_listGroupObject.Count == 0)
                    return m_rcRegion;
                RectangleF r = m_listGroupObject[0].NormalRegion;
                foreach (ItiDrawObject obj in m_listGroupObject)
                    r = RectangleF.Union(r, obj.NormalRegion);
                return r;
            }
            set
            {
                RectangleF old = Region;
                // These are the scale factors from the old box to the new one, and a zero old side
                // keeps a scale of 1. For example, going from (0, 0, 10, 20) to (5, 5, 20, 40)
                // gives 2 and 2, so a member at (2, 4, 3, 3) becomes (9, 13, 6, 6).
                float sx = old.Width != 0 ? value.Width / old.Width : 1;
                float sy = old.Height != 0 ? value.Height / old.Height : 1;
                foreach (ItiDrawObject obj in m_listGroupObject)
                {
                    RectangleF r = obj.Region;
                    obj.Region = new RectangleF(value.X + (r.X - old.X) * sx, value.Y + (r.Y - old.Y) * sy, r.Width * sx, r.Height * sy);
                }
                m_rcRegion = value;
            }
        }

        public override void EndResize()
        {
            foreach (ItiDrawObject obj in m_listGroupObject)
                obj.EndResize();
        }

        public override void Draw(Graphics g, float fZoom)
        {
            foreach (ItiDrawObject obj in m_listGroupObject)
            {
                bool bPreview = obj.SetPreview;
                // Lends the group's preview state to the member for this one draw, then restores
                // the member's own flag.
                obj.SetPreview = bPreview || SetPreview;
                obj.Draw(g, fZoom);
                obj.SetPreview = bPreview;
            }
        }

        public override object Clone()
        {
            ItiGroup clone = (ItiGroup)base.Clone();
            // The base copy shares this list, so a fresh list of cloned members is built, and each
            // member points back at the new group.
            clone.m_listGroupObject = new List<ItiDrawObject>();
            foreach (ItiDrawObject obj in m_listGroupObject)
            {
                ItiDrawObject sub = (ItiDrawObject)obj.Clone();
                sub.m_itiGroupParent = clone;
                clone.m_listGroupObject.Add(sub);
            }
            return clone;
        }
    }
}
