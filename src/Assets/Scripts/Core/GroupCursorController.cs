/*
 * Plans and plays a reorder of the list tiles. ReorderList works out the moves from one order to
 * another and fills the shared TrajectoryQueue with waypoints. Update then advances along them
 * each frame, sets each moved tile's sibling index once its waypoints are passed, and enables the
 * stored button at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

//---------------------------------------------------------------------------
// GroupCursorController.cs
// Shows how one order of the list turns into another: each place in turn gets the tile that
// belongs there, the cursor walking 8 waypoints a move and dropping the tile at the last one.
// When all moves are shown the given button becomes interactable.
//---------------------------------------------------------------------------
public class GroupCursorController : MonoBehaviour
{
    public const int waypointsPerMove = 8;
    private const float waypointsPerSecond = 20f;
    private const float tileHeight = 60f;

    public TrajectoryQueue trajectoryQueue = new TrajectoryQueue();
    private CursorMode mode;

    private readonly List<ReorderableListElement> movingTiles = new List<ReorderableListElement>();
    private readonly List<int> targetPlaces = new List<int>();
    private Button buttonToEnable;
    private float speed;
    private float waypointReached;

    public void SetMode(CursorMode cursorMode)
    {
        mode = cursorMode;
    }

    public void DemonstrateReorder(List<ReorderableListElement> elements, List<string> objects, List<string> desiredOrder, Button beginButton, Animator animator)
    {
        ReorderList(elements, objects, desiredOrder, beginButton, animator, 1f);
    }

    public void ReorderList(List<ReorderableListElement> elements, List<string> fromOrder, List<string> toOrder, Button button, Animator animator, float speed)
    {
        List<string> order = new List<string>(fromOrder);
        // Start point; an end point is added after all moves, so a plan with no moves still has
        // two waypoints.
        List<Vector3> trajectory = new List<Vector3> { new Vector3(0, 0, 0) };
        movingTiles.Clear();
        targetPlaces.Clear();

        for (int place = 0; place < toOrder.Count; place++)
        {
            // Each place in turn takes the item toOrder puts there; every toOrder item must be in
            // the working order, as an IndexOf of -1 would make RemoveAt throw.
            int from = order.IndexOf(toOrder[place]);
            if (from == place) continue;

            order.RemoveAt(from);
            order.Insert(place, toOrder[place]);
            movingTiles.Add(elements.Find(e => e.gameObject.name == toOrder[place]));
            targetPlaces.Add(place);
            for (int w = 0; w < waypointsPerMove; w++)
            {
                // Runs from row `from` at w 0 to row `place` at w 7; from 2 to 0 gives rows 2,
                // 1.71, ..., 0, each row 60 units lower.
                float row = from + (place - from) * w / (float)(waypointsPerMove - 1);
                trajectory.Add(new Vector3(0, -row * tileHeight, 0));
            }
        }
        trajectory.Add(new Vector3(0, 0, 0));

        trajectoryQueue.trajectory = trajectory;
        buttonToEnable = button;
        this.speed = speed;
        waypointReached = 0;
    }

    void Update()
    {
        if (buttonToEnable == null) return;

        int movesDone = (int)waypointReached / waypointsPerMove;
        // At 20 waypoints a second times speed, the single move of [A,B,C] to [C,A,B] lands after
        // 0.4 s at speed 1, and with 10 waypoints the button is enabled at 0.45 s.
        waypointReached += waypointsPerSecond * speed * Time.deltaTime;
        // Starts from the moves counted before this frame's step, so several moves can land in one
        // long frame.
        for (int move = movesDone; move < movingTiles.Count && waypointReached >= (move + 1) * waypointsPerMove; move++)
        {
            movingTiles[move].transform.SetSiblingIndex(targetPlaces[move]);
        }

        if (waypointReached >= trajectoryQueue.trajectory.Count - 1)
        {
            buttonToEnable.interactable = true;
            buttonToEnable = null;
        }
    }
}
