/*
 * Builds waypoint chains from Transform lists set in the inspector. On Start, each list is handed
 * to GameManager.BuildWaypointChainFromList, optionally reversed first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WaypointRebuilder : MonoBehaviour
{
    [System.Serializable]
    public class WaypointList
    {
        public bool reverseOrder;
        public List<Transform> waypoints;
    }
    public List<WaypointList> waypointLists;

    void Start()
    {
        foreach (WaypointList wpl in waypointLists)
        {
            if (wpl.reverseOrder)
            {
                // List.Reverse works in place, so the stored list itself is reversed.
                wpl.waypoints.Reverse();
            }
            Singleton<GameManager>.Instance.BuildWaypointChainFromList(wpl.waypoints, false, false);
        }
    }
}
