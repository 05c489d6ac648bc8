/*
 * Shows a timer bar on a Slider object named HourGlass, reusing one found in the scene or
 * instantiating the Resources prefab of that name. StartHourglass sets maxTime and resets the
 * time. Every CurrentTime set stores position = Clamp01(time / maxTime) and shows 1 - position, so
 * the bar drains from full to empty. For example, maxTime 10 and CurrentTime 2.5 give position
 * 0.25 and a slider value of 0.75.
 */
using UnityEngine;
using System;
using UnityEngine.UI;


namespace QuateVia.ingame
{
    public class HourGlass
    {
        private const string INSTANCE_NAME = "HourGlass";

        private Slider slider;
        private RectTransform fillRect;
        private Image fillImage;
        private GameObject hourGlassObj;
        private float _currentTime;
        private float position = 1f;

        public HourGlass(HourGlassType type)
        {
            hourGlassObj = GameObject.Find(INSTANCE_NAME);

            Type = type;

            if (hourGlassObj == null) {
                hourGlassObj = UnityEngine.Object.Instantiate(Resources.Load(INSTANCE_NAME)) as GameObject;
                hourGlassObj.name = INSTANCE_NAME;
            }

            slider = hourGlassObj.GetComponent<Slider>();
            slider.value = position;
            // The object needs a RectTransform child at Fill Area/Fill with an Image, and color
            // reads and writes that Image.
            fillRect = (RectTransform)hourGlassObj.transform.Find("Fill Area/Fill");
            fillImage = fillRect.GetComponent<Image>();
            hourGlassObj.SetActive(true);
        }

        public enum HourGlassType
        {
            LevelTimeout,
            TrialTimeout,
        }

        public float maxTime
        {
            get; private set;
        }

        public float CurrentTime
        {
            get { return _currentTime; }
            // Before StartHourglass, maxTime is 0, so this divides by zero. Times past maxTime
            // clamp to an empty bar.
            set { _currentTime = value; position = Mathf.Clamp01(_currentTime / maxTime); if (slider != null) { slider.value = 1 - position; } }
        }
        public HourGlassType Type
        {
            get; set;
        }

        public Color color
        {
            get { return fillImage.color; }
            set { fillImage.color = value; }
        }

        public bool visible
        {
            get { return hourGlassObj.activeSelf; }
            set { hourGlassObj.SetActive(value); }
        }

        /// <summary>
        /// Where the bar stands in the world, for effects shown over it.
        /// </summary>
        public Vector3 barPosition
        {
            get { return hourGlassObj.transform.position; }
        }

        public virtual void StartHourglass(float seconds)
        {
            maxTime = seconds;
            position = 0f;
            CurrentTime = 0f;
        }

        public virtual void EndTrial()
        {
            if (position >= 1f)
            {
                position = 1;
            }
        }
    }
}
