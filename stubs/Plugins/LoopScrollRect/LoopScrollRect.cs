// Stand-in for the LoopScrollRect plug-in's LoopScrollRect (replaced by a small working copy).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scroll list of totalCount rows that makes only the rows that fill its view (all of them
    /// while sizes are unknown), under content, from prefabSource. Each row is told its data index
    /// through the game's item interface ILoopScrollItem.SetDataIndex(int).
    /// </summary>
    public abstract class LoopScrollRect : UIBehaviour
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

        /// <summary>Returns every row and forgets the count.</summary>
        public void ClearCells()
        {
            itemTypeStart = 0;
            itemTypeEnd = 0;
            totalCount = 0;
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                prefabSource.ReturnObject(content.GetChild(i));
            }
        }

        /// <summary>Rebuilds the rows from data index offset.</summary>
        public void RefillCells(int offset = 0)
        {
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                prefabSource.ReturnObject(content.GetChild(i));
            }
            itemTypeStart = offset;
            itemTypeEnd = offset;
            Fill();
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
            Fill();
        }

        /// <summary>The row's length along the scroll direction.</summary>
        protected abstract float GetSize(RectTransform item);

        private void Fill()
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            float viewSize = view != null ? GetSize(view) : 0f;
            float filled = 0f;
            for (int i = 0; i < content.childCount; i++)
            {
                filled += GetSize(content.GetChild(i) as RectTransform);
            }
            while (itemTypeEnd < totalCount && (viewSize <= 0f || filled < viewSize))
            {
                GameObject row = prefabSource.GetObject();
                row.transform.SetParent(content, false);
                ProvideData(row.transform, itemTypeEnd);
                itemTypeEnd++;
                filled += GetSize(row.transform as RectTransform);
            }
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
