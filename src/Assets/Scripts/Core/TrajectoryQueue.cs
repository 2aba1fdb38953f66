using System.Collections.Generic;
using UnityEngine;

// The waypoints the group cursor walks: a start point, 8 waypoints a move and an end point.
public class TrajectoryQueue
{
    public List<Vector3> trajectory = new List<Vector3>();
}
