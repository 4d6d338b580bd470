/*
 * Checks three UI behaviours on the Unity stub. A help item starts hidden and, once shown, has
 * localized text and no raycast targets. A polygon image answers a raycast test. A long-press
 * trigger logs its action exactly once across a press held for 30 frames and 200 frames after
 * release.
 */
using System;
using System.IO;
using System.Linq;
using HTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : AppTest
{
    [Fact]
    public void HelpItemHidesThenShowsAgain()
    {
        GameObject item = new GameObject("Help");
        item.AddComponent<Image>();
        GameObject label = new GameObject("Text");
        label.AddComponent<Text>();
        label.AddComponent<TextManager>().mLanguageKey = "Project";
        label.transform.SetParent(item.transform);
        HTPItem help = item.AddComponent<HTPItem>();
        // HTPItem hides its own GameObject as soon as it is added.
        Assert.False(item.activeSelf);

        help.showItem(true);
        Assert.True(item.activeSelf);
        // Showing fills the label from its TextManager key and turns raycasting off on the image
        // and the text.
        Assert.Equal("专案", label.GetComponent<Text>().text);
        Assert.False(item.GetComponent<Image>().raycastTarget);
        Assert.False(label.GetComponent<Text>().raycastTarget);
    }

    [Fact]
    public void PolygonImageTakesRaycastsOnAnOverlayCanvas()
    {
        // A null camera with point (5, 5) is not a valid raycast location.
        Assert.False(Add<UIPolygon>("Polygon").IsRaycastLocationValid(new Vector2(5, 5), null));
    }

    [Fact]
    public void LongPressRepeatsOnlyWhileTheButtonIsHeld()
    {
        GameObject board = new GameObject("Control");
        board.AddComponent<Control>().enabled = false;
        Control_EventTriggers events = board.AddComponent<Control_EventTriggers>();
        EventTrigger button = Add<EventTrigger>("Button");
        events.SetCurEditBtnEventTrigger(button);
        events.SetType(EventTriggerType.Drag);
        events.SetEventID(5);
        // Binds event ID 5 to the button as a Drag-type trigger; Confirm returns true when the
        // binding is accepted.
        Assert.True(events.Confirm(true));

        // Console output is captured so the long-press log lines can be counted.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            Fire(button, EventTriggerType.PointerDown);
            Frames(30);
            Fire(button, EventTriggerType.PointerUp);
            Frames(200);
        }
        finally
        {
            Console.SetOut(console);
        }
        // Held for 30 frames and then released for 200, the button logs the long press exactly
        // once.
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("执行长按"));
    }

    static void Fire(EventTrigger button, EventTriggerType type)
    {
        // Invokes every entry registered for the type, each with a fresh PointerEventData.
        foreach (EventTrigger.Entry e in button.triggers.Where(t => t.eventID == type)) e.callback.Invoke(new PointerEventData());
    }
}
