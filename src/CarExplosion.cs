/*
 * Clicking the car hides it, plays its sound and shows the explosion object, then destroys the car
 * once that sound has finished.
 */
using QuateVia;
using QuateVia.game;
using UnityEngine;

public class CarExplosion : MonoBehaviour
{
    public GameObject explosion;
    public GameObject headLight;
    
    // Start is called before the first frame update
    void Start()
    {
        gameObject.AddEventListener<MouseDownEvent>(Explosion);
    }

    static void Explosion(MouseEvent e)
    {
        var car = e.sender;
        car.GetComponent<CarNavigation>().enabled = false;
        car.GetComponent<MeshRenderer>().enabled = false;
        car.GetComponent<AudioSource>().enabled = true;
        var expl = car.GetComponent<CarExplosion>();
        expl.headLight.SetActive(false);
        expl.explosion.SetActive(true);
        // The extra 0.1 seconds keeps the car alive until its sound has fully played.
        float dur = car.GetComponent<AudioSource>().clip.length + 0.1f;
        Destroy( car, dur);
        // Disabling the script stops this component's further Unity updates while the car waits to
        // be destroyed.
        expl.enabled = false;
    }
}
