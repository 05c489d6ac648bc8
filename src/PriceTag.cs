/*
 * Stores a price and writes it into priceText on each assignment, so priceText must be set first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class PriceTag : MonoBehaviour
{
    private int _price;

    public int Price
    {
        get { return _price; }
        set
        {
            _price = value;
            priceText.SetText("{0}", _price);
        }
    }

    [FormerlySerializedAs("gold")] public TextMeshProUGUI priceText;
}
