/*
 * Raises OnContentSizeChanged whenever Unity reports that this RectTransform's dimensions changed.
 * The empty default handler lets it fire with no subscribers.
 */
using System;
using UnityEngine;


namespace JallaRio.Components
{
    public class ScrollViewExtension : MonoBehaviour
    {
        public event Action OnContentSizeChanged = () => { };

        void OnRectTransformDimensionsChange()
        {
            OnContentSizeChanged();
        }
    }
}
