/*
 * Only holds inspector references to a text input and its yes and no buttons.
 */
using UnityEngine;

public class FileNameInput : MonoBehaviour
{
    public UIInput inputBox;
    public GameObject yesButtonObj;
    public GameObject noButtonObj;

}
