using Candlelight;
using UnityEngine;

/// <summary>
/// Sorting layers override for components like spine.
/// Since spine doesn't support setting the sorting layer by code
/// this is makes it simple enought to change it in editor time.
/// </summary>
[ExecuteInEditMode]
public class SortingLayerOverride : MonoBehaviour
{
    /// <summary>
    /// Member names are written to the renderer via ToString, so each must match a project sorting
    /// layer name exactly; renaming one breaks that mapping.
    /// </summary>
    public enum SortingLayer
    {
        Default,    //	"Default"
        Items,      //	"Items"
        Background, //	"Background"
        GUI,        //	"GUI"
        Top,        //	"Top"
        Effects,    //	"Effects"
        Decorators, //	"Decorators"
        Card,       //	"Card"
    }

    [SerializeField, PropertyBackingField("Layer")]
    SortingLayer sortingLayer;
    
    [SerializeField, PropertyBackingField("Order")]
    int sortingOrder;

    public SortingLayer Layer
    {
        get { return sortingLayer; }
        set
        {
            sortingLayer = value;
            UpdateLayer();
        }
    }

    public int Order
    {
        get { return sortingOrder; }
        set
        {
            sortingOrder = value;
            UpdateLayer();
        }
    }

    void OnEnable()
    {
        UpdateLayer();
    }

    /// <summary>
    /// Applies only to the first Renderer on this object or its children; with none found, nothing
    /// changes.
    /// </summary>
    void UpdateLayer()
    {
        Renderer renderer = GetComponentInChildren<Renderer>();
        if (renderer != null)
        {
            renderer.sortingLayerName = sortingLayer.ToString();
            renderer.sortingOrder = sortingOrder;
        }
    }
}
