/*
 * Serializable bundle of one scene lighting setup: lightmaps given both as textures and as
 * resource names, ambient, sun and player light settings, sky gradient, fog, clouds and background
 * color.
 */
using UnityEngine;

[System.Serializable]
public struct LightingInfo {
    public Texture2D[] lightmaps;
    public string[] lightmapResources;
    public Color ambientLightColor;
    public Transform sunLightDirection;
    public Vector3 sunLightDirectionVector;
    public Color sunLightColor;
    public float sunLightIntensity;
    public Vector3 playerLightDirection;
    public Color playerLightColor;
    public float playerLightIntensity;
    public Gradient skyGradient;
    public Color fogColor;
    public GameObject cloudPrefab;
    public Color backgroundColor;
}
