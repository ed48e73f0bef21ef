using System;
using System.Collections;
using System.Collections.Generic;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Milarel.UI.RunScene.Controller
{
    public class GyroController : CommonUIBase, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private float beginMoveAngle = 5f;
        private static float maxMeterAngle = 45f;

        [SerializeField] private Button phoneButton = null;
        [SerializeField] private Image phoneImage = null;

        [SerializeField] private RectTransform gyroMemoryRectTransform = null;
        [SerializeField] private RectTransform currentAngleObject = null;
        [SerializeField] private Text currentAngleText = null;
        [SerializeField] private RectTransform leftMoveArrow = null;
        [SerializeField] private RectTransform rightMoveArrow = null;

        public float DeviceTiltForMove { get { return deviceTiltForMove; } }
        public float BeginMoveAngle { get { return beginMoveAngle; } }

        private float deviceTiltForMove;
        private Action onCompleteInitialize;

        public event Action<ControllEventTypes> OnControllEvent;

        private Quaternion defaultQuaternion;

        protected override void OnAwakeUI()
        {
            phoneButton.onClick.AddListener(() =>
            {
                SendControllEvent(ControllEventTypes.ResetGyro);
            });
        }


        public void Initialize(Action onComplete)
        {
            onCompleteInitialize = onComplete;

            Input.gyro.enabled = true;

            StartCoroutine(WaitResetGyroRotation());

            AdjustMoveArrowWidth(BeginMoveAngle);
        }

        private void AdjustMoveArrowWidth(float beginMoveAngle)
        {
            var arrowMarginOffset = 30f;

            var angleUnitOffset = gyroMemoryRectTransform.sizeDelta.x / (maxMeterAngle * 2);

            var beginMoveOffset = beginMoveAngle * 2 * angleUnitOffset;

            var arrowWidth = (gyroMemoryRectTransform.sizeDelta.x - beginMoveOffset) / 2;

            var pos = leftMoveArrow.anchoredPosition;
            var size = leftMoveArrow.sizeDelta;

            pos.x = -arrowMarginOffset;
            leftMoveArrow.anchoredPosition = pos;

            size.x = arrowWidth + arrowMarginOffset;
            leftMoveArrow.sizeDelta = size;


            pos = rightMoveArrow.anchoredPosition;
            pos.x = arrowMarginOffset;
            rightMoveArrow.anchoredPosition = pos;

            size = rightMoveArrow.sizeDelta;
            size.x = arrowWidth + arrowMarginOffset;
            rightMoveArrow.sizeDelta = size;

            
        }

        private IEnumerator WaitResetGyroRotation()
        {
            while (Input.gyro.attitude.x == 0 && Input.gyro.attitude.y == 0 && Input.gyro.attitude.z == 0 && Input.gyro.attitude.w == 0) yield return null;

            ResetGyroRotation();

            if ( onCompleteInitialize != null )
            {
                var onComplete = onCompleteInitialize;
                onCompleteInitialize = null;
                onComplete();
            }

        }

        

        protected override void Update()
        {
            base.Update();

            KeyControll();
        }
        

        private void KeyControll()
        {
            #if UNITY_EDITOR || UNITY_STANDALONE
            ControllByInput();
            #else
            ControllByAttitude();
            #endif

            AdjustCurrentGyroMeter();
        }

        private void AdjustCurrentGyroMeter()
        {
            var gyroMemoryUpperWidth = gyroMemoryRectTransform.sizeDelta.x / 2;
            var angle = deviceTiltForMove;

            var pos = currentAngleObject.anchoredPosition;

            if ( angle < -maxMeterAngle )
            {
                angle = -maxMeterAngle;

            } else if ( angle > maxMeterAngle )
            {
                angle = maxMeterAngle;
            }


            pos.x = angle / maxMeterAngle * gyroMemoryUpperWidth;
            currentAngleObject.anchoredPosition = pos;


            currentAngleText.text = deviceTiltForMove.ToString("n0");
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            SendControllEvent(ControllEventTypes.FinishUp);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SendControllEvent(ControllEventTypes.BeginUp);
        }


        public void ResetGyroRotation()
        {
            var attitude = Input.gyro.attitude;
            defaultQuaternion = Quaternion.Euler(90, 0, 0) * attitude;
        }

        private void ControllByAttitude()
        {
            var attitude = Input.gyro.attitude;
            
            var rotation = Quaternion.Inverse(defaultQuaternion) * (Quaternion.Euler(90, 0, 0) * attitude);

            var eulerAngles = rotation.eulerAngles;

            phoneImage.transform.rotation = Quaternion.Euler(new Vector3(0, eulerAngles.y, 0));

            if (270 <= eulerAngles.y && eulerAngles.y < 360)
            {
                deviceTiltForMove = eulerAngles.y - 360;
            }
            else if ( 0 < eulerAngles.y && eulerAngles.y < 90)
            {
                deviceTiltForMove = eulerAngles.y;
            }
            else
            {
                deviceTiltForMove = 0;
            }
        }
        private void ControllByInput()
        {
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                deviceTiltForMove = -90;
            }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                deviceTiltForMove = 90;
            }
            else
            {
                deviceTiltForMove = 0;
            }

            

            if (Input.GetKeyUp(KeyCode.Space))
            {
                SendControllEvent(ControllEventTypes.FinishUp);
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                SendControllEvent(ControllEventTypes.BeginUp);
            }
            
        }
        

        protected override void OnDestroyUI()
        {
            base.OnDestroyUI();
            OnControllEvent = null;
            onCompleteInitialize = null;
            phoneButton.onClick.RemoveAllListeners();
        }


        private void SendControllEvent(ControllEventTypes type)
        {
            if ( OnControllEvent != null )
            {
                OnControllEvent(type);
            }
        }

        

        public enum ControllEventTypes
        {
            BeginUp,
            FinishUp,
            ResetGyro,
        }
        

    }
}
