/*
 * Keeps tutorial panels, taken from the window's children, parked inactive under standBy and shows
 * one at a time by name inside the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITutorial : SingletonBase<UITutorial>
{
    public Window window;
    public Transform standBy;
    public GameObject currentTutorial;

    private Dictionary<string,GameObject> tutorialTable = new Dictionary<string, GameObject>();

    protected override void OnAwake()
    {
        base.OnAwake();
        Transform rootTransform = window.transform;
        GameObject background = window.background.gameObject;
        // Every child other than the background is deactivated and indexed by its name; a repeated
        // name makes Dictionary.Add throw.
        for(int i = 0 ; i < rootTransform.childCount ; i++)
        {
            GameObject obj = rootTransform.GetChild(i).gameObject;
            if(background == obj) continue;
            obj.SetActive(false);

            tutorialTable.Add(obj.name, obj);
        }
        // Reparenting happens in a second loop because moving children inside the first would
        // shift the child indexes being walked.
        foreach(GameObject obj in tutorialTable.Values)
        {
            obj.transform.parent = standBy;
        }

        window.Close();
    }

    public void OpenByName(string name)
    {
        if(currentTutorial != null)
        {
            currentTutorial.SetActive(false);
            currentTutorial.transform.parent = standBy;
        }

        // An unknown name throws KeyNotFoundException, after the previous panel has already been
        // parked.
        currentTutorial = tutorialTable[name];
        currentTutorial.transform.parent = window.transform;
        window.OpenAtCenter();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
