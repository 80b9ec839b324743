/*
 * Pans an orthographic map camera by touch drag with deceleration, keeps it within bounds, and
 * zooms in on a tapped or clicked city. Each frame, Update turns a drag into a velocity and an
 * opposing deceleration, moves the camera, checks for a new tap through checkTouch, then eases the
 * zoom and clamps the position. checkTouch sets isZoomed and isCitySelected together: selecting a
 * city lights it and shows the side panel, and a map tap left of the camera centre reverses this.
 * The SidePanel object must be found and active at Start, since questPanel hides it there.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CameraController : MonoBehaviour
{

    public float speed;
    private float tempLocation;
    private RuntimePlatform platform;
    private bool isZoomed;
    private bool isCitySelected;
    /// <summary>
    /// These are orthographic sizes; the smaller focus value shows less of the map.
    /// </summary>
    private int normalZoom = 5;
    private int focusZoom = 2;
    private float smooth = 5f;
    private GameObject sidePanel;

    private Vector3 CameraVelocity;
    private Vector3 CameraDeacc;

    // Use this for initialization
    void Start()
    {
        platform = Application.platform;
        sidePanel = GameObject.Find("SidePanel");

        CameraVelocity = new Vector3(0, 0, 0);
        CameraDeacc = new Vector3(0, 0, 0);

        questPanel(false);
    }

    // Update is called once per frame
    void Update()
    {

        if (!isCitySelected && Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                Vector3 drag = Input.GetTouch(0).deltaPosition * -1;
                // deltaPosition is the screen-pixel move since the last frame. It is inverted so
                // the map follows the finger and scaled by 5 into world units per second.
                CameraVelocity = new Vector3(drag.x * 5, drag.y * 5, 0);

                // The deceleration opposes the drag with magnitude speed. For example, drag.x 10
                // gives velocity.x 50 and deceleration -speed.
                CameraDeacc = new Vector3(drag.x > 0 ? -speed : speed, drag.y > 0 ? -speed : speed, 0);

            }
        }
        // While zoomed, motion is cleared each frame, so panning only works in the overview.
        if (isZoomed)
        {
            CameraVelocity.Set(0, 0, 0);
            CameraDeacc.Set(0, 0, 0);
        }


        //decelerating Camera
        CameraVelocity.x = CameraVelocity.x + Time.deltaTime * CameraDeacc.x;
        CameraVelocity.y = CameraVelocity.y + Time.deltaTime * CameraDeacc.y;


        // Once the velocity crosses zero and takes the deceleration's sign, both are cleared so
        // the camera stops instead of reversing. With speed 20, a velocity of 50 stops after 2.5
        // seconds.
        if (((CameraVelocity.x > 0) && (CameraDeacc.x > 0)) ||
        ((CameraVelocity.x < 0) && (CameraDeacc.x < 0)))
        {
            CameraVelocity.x = 0;
            CameraDeacc.x = 0;

        }

        if (((CameraVelocity.y > 0) && (CameraDeacc.y > 0)) ||
        ((CameraVelocity.y < 0) && (CameraDeacc.y < 0)))
        {
            CameraVelocity.y = 0;
            CameraDeacc.y = 0;

        }


        Vector3 movement = new Vector3(CameraVelocity.x * Time.deltaTime, CameraVelocity.y * Time.deltaTime, 0);

        transform.Translate(movement);

        // Mobile players react only to the first touch's Began phase; every other platform reacts
        // to a left mouse press.
        if (platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    checkTouch(Input.GetTouch(0).position);
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                checkTouch(Input.mousePosition);
            }
        }

        // Zoom and clamping run after the move, so this frame's position is kept in bounds.
        adjustZoom();
        adjustCameraView();
    }

    private void adjustCameraView()
    {

        if (isZoomed)
        {
            // The zoomed bounds are wider. A position past either edge snaps to the edge that has
            // the same sign.
            if ((transform.position.x > 37.4f) || (transform.position.x < -32.5f))
            {
                tempLocation = transform.position.x > 0 ? 37.4f : -32.5f;
                transform.position = new Vector3(tempLocation, transform.position.y, transform.position.z);
            }
            if ((transform.position.y > 22) || (transform.position.y < -22))
            {
                tempLocation = transform.position.y > 0 ? 22 : -22;
                transform.position = new Vector3(transform.position.x, tempLocation, transform.position.z);
            }
        }
        else
        {
            if ((transform.position.x > 21.5) || (transform.position.x < -16.5f))
            {
                tempLocation = transform.position.x > 0 ? 21.5f : -16.5f;
                transform.position = new Vector3(tempLocation, transform.position.y, transform.position.z);
            }
            if ((transform.position.y > 13.4f) || (transform.position.y < -13f))
            {
                tempLocation = transform.position.y > 0 ? 13.4f : -13f;
                transform.position = new Vector3(transform.position.x, tempLocation, transform.position.z);
            }
        }


    }

    private void checkTouch(Vector3 position)
    {

        Ray ray = Camera.main.ScreenPointToRay(position);
        Debug.Log("RayOrigin: " + ray);

        // hit.collider is null when the ray meets no 2D collider.
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);



        if ((hit.collider != null) && (hit.collider.tag == "City") && !isCitySelected)
        {
            Debug.Log(hit.collider.tag);
            isZoomed = true;
            isCitySelected = true;

            // The offset of 8 in x leaves the city 8 units left of the camera centre.
            StartCoroutine(Transition(new Vector3(hit.collider.transform.position.x + 8,
                                     hit.collider.transform.position.y,
                                     transform.position.z)));

            Light cityLight = hit.collider.gameObject.GetComponent<Light>();
            // Each City-tagged object is expected to carry a Light component.
            cityLight.enabled = true;

            questPanel(true);
            setSelectedCityName(hit.collider.name);
        }
        else if ((hit.collider != null) && (hit.collider.tag == "Map") && isCitySelected)
        {
            // Only taps left of the camera centre deselect; taps on the right half are ignored.
            if (ray.origin.x < transform.position.x)
            {
                isZoomed = false;
                isCitySelected = false;

                // Turns off every city's light, not only the selected one.
                GameObject[] cities = GameObject.FindGameObjectsWithTag("City");

                foreach (GameObject city in cities)
                {
                    Light cityLight = city.GetComponent<Light>();
                    cityLight.enabled = false;
                }

                questPanel(false);
            }
        }
    }

    private void adjustZoom()
    {

        if (isZoomed)
        {
            // Easing with t = deltaTime * smooth closes a fixed share of the gap each frame. At 60
            // fps t is about 0.083, so a size of 5 moves to about 4.75 on the first frame toward
            // 2.
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, focusZoom, Time.deltaTime * smooth);
        }
        else
        {
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, normalZoom, Time.deltaTime * smooth);
        }
    }


    private IEnumerator Transition(Vector3 targetPos)
    {
        float t = 0;
        Vector3 startingPos = transform.position;
        while (t < 1.0f)
        {
            // t rises by ten times deltaTime, so the move takes about 0.1 seconds, and Lerp clamps
            // t, so the last frame lands on the target.
            t += Time.deltaTime * 10f;

            transform.position = Vector3.Lerp(startingPos, targetPos, t);
            yield return 0;
        }
    }

    private void questPanel(bool status)
    {
        sidePanel.SetActive(status);
    }

    private void setSelectedCityName(string name)
    {
        // By default GetComponentInChildren skips inactive objects, so this depends on
        // questPanel(true) being called first.
        Text cityName = sidePanel.GetComponentInChildren<Text>();
        cityName.text = name;
    }
}
