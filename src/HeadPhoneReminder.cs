/*
 * Shows a headphone reminder once after a new player is selected, then slides it away and destroys
 * it. Start consumes the static newPlayerSelected flag, so only the first instance after a
 * selection shows. If the UI setting is off or the flag is clear, the object destroys itself at
 * once.
 */
using TMPro;
using UnityEngine;

public class HeadPhoneReminder : MonoBehaviour
{
    public TextMeshProUGUI text;
    public GameObject headphones;

    float timer = 0;
    Vector3 currentVelocity = new Vector3();
    public static bool newPlayerSelected = false;

    void Start()
    {
        if (!QuateVia.game.GameSettings.uiSettings.showHeadPhoneReminder)
        {
            Destroy(gameObject);
            return;
        }
        if (!newPlayerSelected)
        {
            Destroy(gameObject);
        }
        else
        {
            headphones.SetActive(true);
            newPlayerSelected = false;
        }
    }

    void Update()
    {
        // Unscaled time keeps the timing running while paused. After 3 seconds the reminder eases
        // toward (0, -50, 0), and at 5 seconds it is destroyed.
        timer += Time.unscaledDeltaTime;
        if (timer > 3)
        {
            transform.position = Vector3.SmoothDamp(transform.position, new Vector3(0, -50, 0), ref currentVelocity, 2);
        }
        if(timer > 5)
        {
            Destroy(gameObject);
        }
    }
}
