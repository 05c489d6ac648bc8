/*
 * A button handler that toggles the test robot on the Ekapeli instance.
 */
using static QuateVia.Ekapeli;
using UnityEngine;
using UnityEngine.UI;

public class RobotButton : MonoBehaviour {

    public void OnClick() {
        EkapeliInstance.ToggleTestRobot();
    }
}
