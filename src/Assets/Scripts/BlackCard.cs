/*
 * Holds a black card's text and copies it into the linked UI Text whenever Initialize is called.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;

public class BlackCard : MonoBehaviour
{
    public string Text;

    public Text UIText;
    public void Initialize(string value)
    {
        Text = value;
        UIText.text = Text;
    }
    
}
