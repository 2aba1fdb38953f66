// Stand-in for Unity UI Extensions' ReorderableList: a drag is begun on an element while its list
// is draggable and ended at a target index, which moves the element there and fires OnElementDropped.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public struct ReorderableListEventStruct
    {
        public GameObject DroppedObject;
        public int FromIndex;
        public int ToIndex;
    }

    public class ReorderableList : MonoBehaviour
    {
        public bool IsDraggable = true;
        public RectTransform Content;
        public UnityEvent<ReorderableListEventStruct> OnElementDropped = new UnityEvent<ReorderableListEventStruct>();
    }

    public class ReorderableListElement : MonoBehaviour
    {
        bool dragging;

        ReorderableList List()
        {
            Transform t = transform;
            while (t.GetComponent<ReorderableList>() == null) t = t.parent;
            return t.GetComponent<ReorderableList>();
        }

        public bool BeginDrag()
        {
            dragging = List().IsDraggable;
            return dragging;
        }

        public void EndDrag(int toIndex)
        {
            if (!dragging) return;
            dragging = false;
            int fromIndex = transform.GetSiblingIndex();
            transform.SetSiblingIndex(toIndex);
            List().OnElementDropped.Invoke(new ReorderableListEventStruct { DroppedObject = gameObject, FromIndex = fromIndex, ToIndex = transform.GetSiblingIndex() });
        }

        public void MaybeCancelDrag()
        {
            dragging = false;
        }
    }
}
