using UnityEngine;
using UnityEngine.UI;
using System;

/**
 * Use Canvas' optimizeVertexData instead
 */
[Obsolete]
public class CulledImage : Image {
}
