/*
 * One row of a key-binding list. It places itself by index within the list, labels itself with a
 * key name, and sends its button clicks to MenuManager.ChangeKey along with its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyEntryRelay : MonoBehaviour
{
    [SerializeField] Text keyName;
    [SerializeField] Button keyButton;
    [SerializeField] Text buttonText;

    public float positionX;
    public float heightStep = 10.0f;

    /// <summary>
    /// Read live from the button's RectTransform, so Place uses whatever height the layout
    /// currently gives.
    /// </summary>
    public float buttonHeight
    {
        get {
            return keyButton.GetComponent<RectTransform>().rect.height;
        }
    }

    public void Place(int i, float listHeight)
    {
        RectTransform rt = GetComponent<RectTransform>();
        Vector3 pos = rt.localPosition;
        pos.x = positionX;
        // Rows stack down from listHeight/2, one heightStep+buttonHeight apart, offset to each row's
        // centre; listHeight=200, step=10, height=30 gives y=75 for i=0 and 35 for i=1.
        pos.y = (listHeight / 2.0f) - i * (heightStep + buttonHeight) - (heightStep + buttonHeight/2.0f);
        rt.localPosition = pos;
    }

    public void Bind(MenuManager m)
    {
        // Each call adds another listener, so binding the same row twice makes one click call
        // ChangeKey twice.
        keyButton.onClick.AddListener(() =>
        {
            m.ChangeKey(gameObject);
        });
    }

    public void Rename(string s)
    {
        gameObject.name = s;
        keyName.text = s;
    }

    public void ChangeButtonText(string s)
    {
        // The exact string "None" is shown as a dimmed, bold-italic "Unassigned". Any other text
        // is shown normally at full opacity, and the colour's RGB is kept in both cases.
        if (s == "None")
        {
            buttonText.text = "Unassigned"; buttonText.fontStyle = FontStyle.BoldAndItalic; buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 0.5f);
        } else
        {
            buttonText.text = s; buttonText.fontStyle = FontStyle.Normal; buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 1.0f);
        }
    }
}
