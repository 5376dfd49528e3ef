// Stand-in for the ComboBox immediate-mode GUI control (Unify community wiki script, global namespace).
using UnityEngine;

public class ComboBox
{
    private Rect rect;
    private GUIContent buttonContent;
    private GUIContent[] listContent;
    private string buttonStyle;
    private string boxStyle;
    private GUIStyle listStyle;
    private bool isClickedComboButton = false;
    private int selectedItemIndex = 0;

    public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle)
    {
        this.rect = rect;
        this.buttonContent = buttonContent;
        this.listContent = listContent;
        this.buttonStyle = buttonStyle;
        this.boxStyle = boxStyle;
        this.listStyle = listStyle;
    }

    public int SelectedItemIndex
    {
        get { return selectedItemIndex; }
        set { selectedItemIndex = value; }
    }

    public int LastIndex
    {
        get { return listContent.Length - 1; }
    }

    /// <summary>
    /// Draws the button; a click opens the list below it, a click on an item selects it and closes the list.
    /// </summary>
    public int Show()
    {
        if (GUI.Button(rect, buttonContent.text))
        {
            isClickedComboButton = !isClickedComboButton;
        }

        if (isClickedComboButton)
        {
            for (int i = 0; i < listContent.Length; i++)
            {
                Rect itemRect = new Rect(rect.x, rect.y + rect.height * (i + 1), rect.width, rect.height);
                if (GUI.Button(itemRect, listContent[i].text))
                {
                    selectedItemIndex = i;
                    isClickedComboButton = false;
                }
            }
        }

        buttonContent = listContent[selectedItemIndex];
        return selectedItemIndex;
    }
}
