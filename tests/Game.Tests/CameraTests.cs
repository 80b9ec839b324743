/*
 * Checks the main camera's drag-pan and city selection using a synthetic touch and synthetic taps
 * in a built scene. A drag must keep the camera moving for a few frames, with each frame moving
 * less than the last, and then stop. Tapping the city must select it and fill the side panel. One
 * later tap keeps that selection and another clears it. A large drag must leave the camera pinned
 * at fixed coordinates set by the 100x100 map collider.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : GameTest
{
    /// <summary>
    /// One moved touch with the same delta on both axes, so a single call pans x and y together.
    /// </summary>
    static void drag(float dx) { EngineHost.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(dx, dx) }); }

    [Fact]
    public void DragPansWithInertiaInsideTheBoundsAndACityTapSelectsIt()
    {
        EngineHost.BuildScene(() =>
        {
            GameObject cam = add("Camera", null, typeof(Camera)), city = add("Anga", null, typeof(BoxCollider2D), typeof(Light)), map = add("Map", null, typeof(BoxCollider2D));
            cam.tag = "MainCamera";
            cam.AddComponent<CameraController>().speed = 10;
            add("Name", add("SidePanel", null), typeof(Text));
            city.tag = "City";
            city.transform.position = new Vector3(0, 3, 0);
            city.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            city.GetComponent<Light>().enabled = false;
            map.tag = "Map";
            map.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
        });
        Transform t = Camera.main.transform;
        Light light = find<Light>("Anga");
        // A negative drag delta moves the camera toward positive x, which is why the first
        // position read below counts as the first frame's movement.
        drag(-2);
        step();
        float a = t.position.x;
        step();
        // The second frame must still move but by less than the first frame did (the camera
        // started at 0, so a is the first frame's move): the pan coasts and slows down.
        Assert.InRange(t.position.x - a, 0.01f, a - 0.01f);
        step(20);
        float x = t.position.x;
        step();
        // After 20 more frames one further step changes nothing, so the coasting has stopped.
        Assert.Equal(x, t.position.x);

        MapTests.clickAt(light.transform.position);
        Assert.True(light.enabled);
        Assert.Equal("Anga", find<Text>("SidePanel/Name").text);
        Assert.Equal(8, t.position.x, 3);
        // A tap at x 12 keeps the selection and the side panel, while the tap at x 4 below turns
        // the city light off and removes the panel.
        MapTests.clickAt(new Vector3(12, 0, 0));
        Assert.True(light.enabled && GameObject.Find("SidePanel"));
        MapTests.clickAt(new Vector3(4, 0, 0));
        Assert.True(!light.enabled && !GameObject.Find("SidePanel"));

        drag(100);
        step(30);
        // A drag of 100 would go far past the map, but the position stops at -16.5 and -13, inside
        // the collider's bounds.
        Assert.Equal(-16.5f, t.position.x);
        Assert.Equal(-13f, t.position.y);
        noExceptions();
    }
}
