/*
 * Debug screen that enables the gyroscope on awake and, on each press of the check button, writes
 * a snapshot of attitude, acceleration, user acceleration and unbiased rotation rate into a text
 * field. Sensors are read only on a press, so the text does not update by itself.
 */
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.GyroDebugScene
{
    public class GyroDebugUi : AnimatorUiBase
    {
        [SerializeField] private Button checkButton  = null;
        [SerializeField] private Text debugText  = null;
        
        protected override void OnAwakeUI()
        {
            Input.gyro.enabled = true;

            checkButton.onClick.AddListener(() =>
            {
                // Each line holds a label followed by comma-separated components. The floats are
                // formatted with the current culture.
                var msg = "attitude : " + Input.gyro.attitude.x + ", " + Input.gyro.attitude.y + ", " + Input.gyro.attitude.z + ", "+ Input.gyro.attitude.w + "  \n";
                msg += "acceleration : " + Input.acceleration.x + ", " + Input.acceleration.y + ", " + Input.acceleration.z +   "  \n";
                msg += "userAcceleration : " + Input.gyro.userAcceleration.x + ", " + Input.gyro.userAcceleration.y + ", " + Input.gyro.userAcceleration.z + "  \n";
                msg += "rotationRateUnbiased : " + Input.gyro.rotationRateUnbiased.x + ", " + Input.gyro.rotationRateUnbiased.y + ", " + Input.gyro.rotationRateUnbiased.z +   "  \n";
                debugText.text = msg;
            });
            
        }

        protected override void OnDestroyUI()
        {
            checkButton.onClick.RemoveAllListeners();
            
            

            base.OnDestroyUI();
        }
    }
}
