/*
 * Holds one white card's text, mirrors it on its UI Text, and on a click writes it into
 * CardsAgainstHumanity.Instance's black card.
 */
using UnityEngine;
using UnityEngine.UI;

public class WhiteCard : MonoBehaviour
{
    public string Text;
    public bool Selected;

    public Text UIText;
    public void Initialize(string value)
    {
        Text = value;
        UIText.text = Text;
    }

    // Il pulsante della carta: riempie il primo spazio vuoto della carta nera
    public void OnWhiteCardButtonClick()
    {
        string filled = CardsAgainstHumanity.Instance.LocalBlackFilled;
        int blank = filled.IndexOf("_____");

        // A used card, or a black card with no blank left, changes nothing.
        if (!Selected && blank >= 0)
        {
            CardsAgainstHumanity.Instance.LocalBlackFilled = filled.Remove(blank, 5).Insert(blank, Text);
            Selected = true;
        }
    }
}
