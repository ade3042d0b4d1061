/*
 * Mirrors this component's enabled state onto a list of objects: enabling it activates every
 * listed object, and disabling it deactivates them again.
 */
using UnityEngine;

public class AutoHideLA : MonoBehaviour
{
    public GameObject[] gameObjectsToHide;
    
    private void OnEnable()
    {
        for (int i = 0; i < gameObjectsToHide.Length; i++)
        {
            gameObjectsToHide[i].SetActive(true);
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < gameObjectsToHide.Length; i++)
        {
            gameObjectsToHide[i].SetActive(false);
        }
    }
}
