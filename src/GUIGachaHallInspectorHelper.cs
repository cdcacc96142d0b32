/*
 * Lets the hall be previewed from the Inspector. It reads the sibling GUIGachaHallWalkPanel's
 * camera mover parent, black opening panel and per-door data, then either resets the camera to the
 * start or jumps it in front of or behind the door numbered GoToDoor. With test set, Start resets
 * and plays the walk panel's FadeIn.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIGachaHallInspectorHelper : MonoBehaviour
{
    public enum Views
    {
        Near = 0,
        Far = 1
    }
    /// <summary>
    /// One-based door number; values above the door count target the last door, and values of 1 or
    /// less target the first.
    /// </summary>
    public int GoToDoor = 5;
    public bool test;
    public Views view = Views.Far;
    private Transform cameraContainer;
    private Transform openBlackPanel;

    private GUIGachaHallWalkPanel walk;
    private List<GUIGachaHallWalkPanel.InnerDataValue> dataVals;

    private void Start()
    {
        if (test)
        {
            GetAllComponent();
            ResetToBegin();
            walk.FadeIn();
        }
        
        Debug.Log("helper test: " + test + " start: " + name);
    }

    /// <summary>
    /// Looks each reference up only while it is still null; every line after the first depends on
    /// the walk panel being on this same GameObject.
    /// </summary>
    private void GetAllComponent()
    {
        if (walk == null)
        {
            walk = GetComponent<GUIGachaHallWalkPanel>();
        }

        if (cameraContainer == null)
        {
            cameraContainer = walk.camera_axis_x_mover.transform.parent;
        }

        if (openBlackPanel == null)
        {
            openBlackPanel = walk.blackOpenAlpher.transform.parent;
        }

        if (dataVals == null)
        {
            dataVals = walk.dataValues;
        }
    }

    private void ActiveDoor()
    {
        openBlackPanel.gameObject.SetActive(true);
        foreach (var item in dataVals)
        {
            item.door.gameObject.SetActive(true);
        }
    }

    private void InActiveEffects()
    {
        foreach (var item in dataVals)
        {
            if (item.door.effectPrefab != null)
            {
                item.door.effectPrefab.gameObject.SetActive(false);
            }
        }
    }

    public void Move()
    {
        GetAllComponent();
        ActiveDoor();
        if (view == Views.Far)
        {
            openBlackPanel.gameObject.SetActive(false);

            // For door n, Far hides door n-1 and places the camera at that door's backPosition;
            // for example, GoToDoor 3 hides dataVals[1] and uses its backPosition. Above the count
            // it behaves as the last door. These indexes need at least two doors.
            if (GoToDoor > dataVals.Count)
            {
                dataVals[dataVals.Count - 2].door.gameObject.SetActive(false);
                cameraContainer.transform.localPosition = dataVals[dataVals.Count - 2].backPosition;
            }
            else if (GoToDoor <= 1)
            {
                cameraContainer.transform.localPosition = dataVals[0].frontPosition;
            }
            else
            {
                dataVals[GoToDoor - 2].door.gameObject.SetActive(false);
                cameraContainer.transform.localPosition = dataVals[GoToDoor - 2].backPosition;
            }
        }

        if (view == Views.Near)
        {
            openBlackPanel.gameObject.SetActive(false);

            // Near hides the same preceding door but places the camera at door n's own
            // frontPosition; for example, GoToDoor 3 uses dataVals[2].frontPosition.
            if (GoToDoor > dataVals.Count)
            {
                dataVals[dataVals.Count - 2].door.gameObject.SetActive(false);
                cameraContainer.transform.localPosition = dataVals[dataVals.Count - 1].frontPosition;
            }
            else if (GoToDoor <= 1)
            {
                cameraContainer.transform.localPosition = dataVals[0].frontPosition;
            }
            else
            {
                dataVals[GoToDoor - 2].door.gameObject.SetActive(false);
                cameraContainer.transform.localPosition = dataVals[GoToDoor - 1].frontPosition;
            }
        }
    }

    /// <summary>
    /// Puts the camera container at the local origin, shows every door and the black panel again,
    /// and hides each door's effectPrefab object.
    /// </summary>
    public void ResetToBegin()
    {
        GetAllComponent();
        cameraContainer.transform.localPosition = Vector3.zero;
        ActiveDoor();
        InActiveEffects();
    }
}
