/*
 * Keeps the round's tiles as children of the reorderable list's Content, named by item, and judges
 * each drop against the round's move allowance. Moves are counted as the flips between the loaded
 * order, which is the first MoveHistory entry, and the current order, so moving a tile back gives
 * moves back. A drop that leaves fewer than zero moves is undone and not logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;
using TMPro;

//---------------------------------------------------------------------------
// ListController.cs
// The tiles of a round, one per item, and the moves made with them.
// A drop that uses more moves than the round allows is moved back.
//---------------------------------------------------------------------------
public class ListController : MonoBehaviour
{
    public MoveHistory moveHistory;
    public bool enforceFlipLimit = true;

    public ReorderableList reorderableList;
    public CounterController counter;

    private bool useFlips;
    private bool showPoints;
    private bool logMoveNextFrame;

    void Start()
    {
        reorderableList.OnElementDropped.AddListener(OnElementDropped);
    }

    void Update()
    {
        if (logMoveNextFrame)
        {
            logMoveNextFrame = false;
            // Logged in the following frame's Update rather than when LogMoveNextFrame is called.
            moveHistory.AddMove(GetCurrentOrder());
        }
    }

    public void Init(List<string> objects, bool showPoints, bool useFlips)
    {
        this.useFlips = useFlips;
        LoadNewList(objects, showPoints);
    }

    // rebuilds the tiles in the given order; the list stays locked until the round is started.
    public void LoadNewList(List<string> order, bool showPoints)
    {
        this.showPoints = showPoints;
        foreach (ReorderableListElement element in GetListElements())
        {
            Destroy(element.gameObject);
        }
        foreach (string item in order)
        {
            GameObject tile = new GameObject(item);
            tile.transform.SetParent(reorderableList.Content);
            tile.AddComponent<ReorderableListElement>();
            tile.AddComponent<TextMeshProUGUI>();
        }
        SetLabels();

        moveHistory = new MoveHistory(order);
        reorderableList.IsDraggable = false;
    }

    private void OnElementDropped(ReorderableListEventStruct drop)
    {
        // The element has already moved when this runs, so the count includes the drop: with 3
        // moves allowed, [A,B,C,D] to [D,A,B,C] costs 3 flips and stands, while [D,C,B,A] costs 6,
        // leaves -3 and is put back at FromIndex.
        if (useFlips && enforceFlipLimit && GetMovesLeft() < 0)
        {
            drop.DroppedObject.transform.SetSiblingIndex(drop.FromIndex);
            counter.ShowMovesLeft(GetMovesLeft(), true);
            return;
        }
        moveHistory.AddMove(GetCurrentOrder());
        SetLabels();
        UpdateFlipCount(true);
    }

    public void UpdateFlipCount(bool warn)
    {
        int movesLeft = GetMovesLeft();
        // The warning shows only when it is asked for and no moves are left.
        counter.ShowMovesLeft(movesLeft, warn && movesLeft <= 0);
    }

    private int GetMovesLeft()
    {
        return counter.numFlips - CalculateFlips(moveHistory.GetMoveHistory()[0], GetCurrentOrder());
    }

    // with showPoints, an item's points are the number of items below it.
    private void SetLabels()
    {
        List<ReorderableListElement> elements = GetListElements();
        for (int i = 0; i < elements.Count; i++)
        {
            string item = elements[i].gameObject.name;
            // With four tiles, the top one is labelled '(3)' and the bottom one '(0)'.
            elements[i].GetComponent<TMP_Text>().text = showPoints ? string.Format("{0} ({1})", item, elements.Count - 1 - i) : item;
        }
    }

    public List<ReorderableListElement> GetListElements()
    {
        List<ReorderableListElement> elements = new List<ReorderableListElement>();
        for (int i = 0; i < reorderableList.Content.childCount; i++)
        {
            elements.Add(reorderableList.Content.GetChild(i).GetComponent<ReorderableListElement>());
        }
        return elements;
    }

    public List<string> GetCurrentOrder()
    {
        return GetListElements().Select(e => e.gameObject.name).ToList();
    }

    public void LogMoveNextFrame()
    {
        logMoveNextFrame = true;
    }

    // the number of item pairs whose order differs: the swaps of neighbours that turn a into b.
    public static int CalculateFlips(List<string> a, List<string> b)
    {
        int flips = 0;
        for (int i = 0; i < a.Count; i++)
        {
            for (int j = i + 1; j < a.Count; j++)
            {
                // Counts each pair of a that b puts the other way round; a [A,B,C] and b [C,A,B]
                // reverse (A,C) and (B,C), giving 2.
                if (b.IndexOf(a[i]) > b.IndexOf(a[j])) flips++;
            }
        }
        return flips;
    }
}
