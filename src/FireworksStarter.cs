/*
 * Spawns the "Fireworks" resource at the main camera's x position, with y and z at zero.
 */
using UnityEngine;

public class FireworksStarter : MonoBehaviour
{
    public void StartFireworks()
    {
        Instantiate(Resources.Load("Fireworks"), new Vector3(Camera.main.transform.position.x, 0f, 0f), Quaternion.identity);
    }
}
