/*
 * Shows a health fraction on a slider and keeps the bar at its target plus an offset, turned the
 * same way as the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingHealthBar : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private Camera camera;
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 offset;

    void Start()
    {
        camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    }

    public void UpdateHealthBar(float currentValue, float maxValue)
    {
        // Float parameters keep this from integer division: 35 of 100 gives 0.35.
        slider.value = currentValue / maxValue;
    }

    void Update()
    {
        transform.rotation = camera.transform.rotation;
        transform.position = target.position + offset;
    }
}
