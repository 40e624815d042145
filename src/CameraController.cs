/*
 * Keeps the camera orbiting the object tagged Player. Each frame the scroll wheel sets the height
 * and, when enabled, a middle-button drag sets the yaw. The camera then eases toward the rotated
 * offset and looks at the target.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float m_Height = 10.0f;
    public float m_Distance = 20.0f;
    [SerializeField] private float m_Angle = 45.0f;
    [SerializeField] private float m_SmoothSpeed = 0.5f;
    [SerializeField] private float m_Sensitivity = 5.0f;
    private Transform m_Target;
    public bool middleMouseButtomChangeAngle;
    private Vector3 refVelocity;

    void Start()
    {
        HandleCamera();
    }

    private void Update()
    {
        var player = GameObject.FindGameObjectWithTag("Player");
        // When no Player is found, the previous target stays in use.
        if(player != null) m_Target = player.transform;
        HandleCamera();
    }

    protected virtual void HandleCamera()
    {
        if (!m_Target)
            return;

        m_Height -= Input.GetAxis("Mouse ScrollWheel") * m_Sensitivity;
        m_Height = Mathf.Clamp(m_Height, 0.0f, 30.0f);

        if (middleMouseButtomChangeAngle)
        {
            if (Input.GetMouseButton(2))
            {
                m_Angle += Input.GetAxis("Mouse X") * m_Sensitivity;
            }
        }

        Vector3 localOffset = (Vector3.forward * -m_Distance) + (Vector3.up * m_Height);
        // With distance 20 and height 10, angle 0 gives offset (0, 10, -20) and angle 90 gives
        // (-20, 10, 0).
        Vector3 rotatedVector = Quaternion.AngleAxis(m_Angle, Vector3.up) * localOffset;
        Vector3 position = m_Target.position;
        Vector3 finalPosition = position + rotatedVector;
        transform.position = Vector3.SmoothDamp(transform.position, finalPosition, ref refVelocity, m_SmoothSpeed);
        transform.LookAt(position);
    }

}
