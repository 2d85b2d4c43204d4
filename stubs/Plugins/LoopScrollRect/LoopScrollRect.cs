// Stand-in for the LoopScrollRect plug-in's LoopScrollRect (replaced by a small working copy).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scroll list of totalCount rows that makes only the rows that fill its view (all of them
    /// while sizes are unknown), under content, from prefabSource. A finger's drag moves content:
    /// the rows coming into view are made, the ones leaving it are returned, and the list stops at
    /// its first and last row. Each row is told its data index through the game's item interface
    /// ILoopScrollItem.SetDataIndex(int).
    /// </summary>
    public abstract class LoopScrollRect : UIBehaviour, IDragHandler
    {
        // The game's row interface lives in the game's assembly, which this one cannot reference.
        private const string ItemInterfaceName = "ILoopScrollItem";
        private const string ItemMethodName = "SetDataIndex";

        public LoopScrollPrefabSource prefabSource = new LoopScrollPrefabSource();
        public int totalCount;
        public RectTransform content;
        public RectTransform viewport;

        protected int itemTypeStart;
        protected int itemTypeEnd;

        // How far the first made row starts before the view's start.
        private float _offset;

        /// <summary>Returns every row and forgets the count.</summary>
        public void ClearCells()
        {
            itemTypeStart = 0;
            itemTypeEnd = 0;
            totalCount = 0;
            ReturnAll();
        }

        /// <summary>Rebuilds the rows from data index offset.</summary>
        public void RefillCells(int offset = 0)
        {
            ReturnAll();
            itemTypeStart = offset;
            itemTypeEnd = offset;
            Scroll(0f);
        }

        // Returns every row and puts the content back at the list's start.
        private void ReturnAll()
        {
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                prefabSource.ReturnObject(content.GetChild(i));
            }
            content.anchoredPosition -= GetVector(_offset);
            _offset = 0f;
        }

        /// <summary>Gives the shown rows their data again (after totalCount or the data changed).</summary>
        public void RefreshCells()
        {
            itemTypeEnd = itemTypeStart;
            for (int i = 0; i < content.childCount; i++)
            {
                if (itemTypeEnd < totalCount)
                {
                    ProvideData(content.GetChild(i), itemTypeEnd);
                    itemTypeEnd++;
                }
                else
                {
                    prefabSource.ReturnObject(content.GetChild(i));
                    i--;
                }
            }
            Scroll(0f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Scroll(GetDimension(eventData.delta));
        }

        /// <summary>The row's length along the scroll direction.</summary>
        protected abstract float GetSize(RectTransform item);

        /// <summary>How far a move of the content by vector goes along the list.</summary>
        protected abstract float GetDimension(Vector2 vector);

        /// <summary>The content's move that goes value along the list.</summary>
        protected abstract Vector2 GetVector(float value);

        /// <summary>
        /// Moves the list by delta (within its first and last row), making the rows that come into
        /// view and returning the ones that leave it.
        /// </summary>
        private void Scroll(float delta)
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            float viewSize = view != null ? GetSize(view) : 0f;
            float offset = _offset + delta;
            float filled = 0f;
            for (int i = 0; i < content.childCount; i++)
            {
                filled += GetSize(content.GetChild(i) as RectTransform);
            }
            while (itemTypeEnd < totalCount && (viewSize <= 0f || filled - offset < viewSize))
            {
                filled += GetSize(MakeRow(itemTypeEnd++, false));
            }
            if (itemTypeEnd >= totalCount)
            {
                offset = Mathf.Min(offset, filled - viewSize);
            }
            while (offset < 0f && itemTypeStart > 0)
            {
                float size = GetSize(MakeRow(--itemTypeStart, true));
                filled += size;
                offset += size;
            }
            offset = Mathf.Max(offset, 0f);
            while (viewSize > 0f && content.childCount > 1 && offset > 0f
                   && offset >= GetSize(content.GetChild(0) as RectTransform))
            {
                float size = GetSize(content.GetChild(0) as RectTransform);
                prefabSource.ReturnObject(content.GetChild(0));
                itemTypeStart++;
                filled -= size;
                offset -= size;
            }
            while (viewSize > 0f && content.childCount > 1
                   && filled - GetSize(content.GetChild(content.childCount - 1) as RectTransform) - offset >= viewSize)
            {
                filled -= GetSize(content.GetChild(content.childCount - 1) as RectTransform);
                prefabSource.ReturnObject(content.GetChild(content.childCount - 1));
                itemTypeEnd--;
            }
            content.anchoredPosition += GetVector(offset - _offset);
            _offset = offset;
        }

        private RectTransform MakeRow(int index, bool first)
        {
            GameObject row = prefabSource.GetObject();
            row.transform.SetParent(content, false);
            if (first)
            {
                row.transform.SetAsFirstSibling();
            }
            ProvideData(row.transform, index);
            return row.transform as RectTransform;
        }

        private static void ProvideData(Transform row, int index)
        {
            foreach (MonoBehaviour behaviour in row.GetComponents<MonoBehaviour>())
            {
                Type item = behaviour.GetType().GetInterface(ItemInterfaceName);
                if (item == null)
                {
                    continue;
                }
                try
                {
                    item.GetMethod(ItemMethodName).Invoke(behaviour, new object[] { index });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
