/*
 * Tests of the mod's camera options, run in a hosted world started by Host.StartWorld and advanced
 * with Engine.RunFrames. Options that apply at once are asserted right after their Value is set,
 * while zoom, body-alpha and ship-control effects need a frame to run first. Board sets the two
 * player fields that mark the player as steering a fresh Ship. The helpers read
 * GameCamera.instance, so each test uses the camera of the world it just started.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

namespace SyleMex.Tests;

public class CameraTests
{
    static GameCamera Cam => GameCamera.instance;

    /// <summary>
    /// Bloom lens dirt intensity from the camera's post-processing profile: 0 once the mod has
    /// removed it, 3 when it is kept.
    /// </summary>
    static float LensDirt => Cam.GetComponent<PostProcessingBehaviour>().profile.bloom.m_Settings.lensDirt.intensity;

    static void AssertLimits(float min, float max, float boat)
    {
        Assert.Equal(min, Cam.m_minDistance);
        Assert.Equal(max, Cam.m_maxDistance);
        Assert.Equal(boat, Cam.m_maxDistanceBoat);
    }

    /// <summary>
    /// Sets the ship and the attached flag directly on the player, which is all the later
    /// ship-control checks read.
    /// </summary>
    static void Board(Player player)
    {
        player.m_shipControl = new GameObject("Ship").AddComponent<Ship>();
        player.m_attachedToShip = true;
    }

    [Fact]
    public void LodBiasOptionAppliesAtOnce()
    {
        Host.StartWorld();
        // After a world starts, the option's default lod bias of 5 is in QualitySettings.
        Assert.Equal(5f, QualitySettings.lodBias);
        Configs.CameraLodBias.Value = 3;
        // The helper reads the bias first and only then restores the default of 5, so the asserted
        // value is the one the option set.
        Assert.Equal(3f, LodBiasThenDefault());
    }

    // Host.StartWorld resets the option, not QualitySettings: the default goes back before asserting.
    static float LodBiasThenDefault()
    {
        float bias = QualitySettings.lodBias;
        Configs.CameraLodBias.Value = 5;
        return bias;
    }

    [Fact]
    public void LodBiasZeroKeepsTheCurrentValue()
    {
        Host.StartWorld();
        Configs.CameraLodBias.Value = 3;
        // Zero is no value to apply: the 3 set just before stays in QualitySettings.
        Configs.CameraLodBias.Value = 0;
        Assert.Equal(3f, LodBiasThenDefault());
    }

    [Fact]
    public void LensDirtIsRemovedWhenAWorldStartsOnlyWithTheOptionOn()
    {
        Host.StartWorld();
        // The option is on by default, so the first world starts with no dirt. Turning it off
        // changes nothing until a world starts again, which is why the test ends and restarts one
        // to see 3.
        Assert.Equal(0f, LensDirt);
        Configs.CameraRemoveLensDirt.Value = false;
        WorldSetup.EndWorld();
        WorldSetup.StartWorld();
        Assert.Equal(3f, LensDirt);
    }

    [Fact]
    public void ZoomingInAllTheWayGivesFirstPerson()
    {
        Player player = Host.StartWorld();
        // The default mode, ZoomToEnable, allows a distance of 0 to 6, and 6 on a boat.
        AssertLimits(0f, 6f, 6f);
        Assert.Equal(0.02f, Cam.m_nearClipPlaneMin);
        // A scroll of +10 zooms in past the minimum of 0, so the distance stops at 0 and the
        // camera sits 0.1 along z from the head point.
        Input.mouseScrollDelta = new Vector2(0f, 10f);
        Engine.RunFrames();
        Assert.Equal(0f, Cam.m_distance);
        Assert.True(Cam.transform.position == player.GetHeadPoint() + new Vector3(0f, 0f, 0.1f));
    }

    [Fact]
    public void EachModeSetsItsLimitsAndDisabledRestoresTheGamesOwn()
    {
        Host.StartWorld();
        Configs.CameraFirstPerson.Value = FirstPersonMode.AlwaysExceptShips;
        // Each mode sets minimum, maximum and boat maximum: 0/0/6 keeps third person on ships
        // only, 0/0/0 is first person everywhere, and Disabled gives back the game's own 1/6/6.
        AssertLimits(0f, 0f, 6f);
        Configs.CameraFirstPerson.Value = FirstPersonMode.Always;
        AssertLimits(0f, 0f, 0f);
        Configs.CameraFirstPerson.Value = FirstPersonMode.Disabled;
        AssertLimits(1f, 6f, 6f);
        Configs.CameraFirstPerson.Value = FirstPersonMode.ZoomToEnable;
        AssertLimits(0f, 6f, 6f);
    }

    [Fact]
    public void DistanceCheckNeverPassesInFirstPerson()
    {
        Player player = Host.StartWorld();
        // The camera 1 m in front of the head: past the check's 0.4 m, the body would show.
        float BodyAlpha(float distance)
        {
            Cam.m_distance = distance;
            Cam.transform.position = player.GetHeadPoint() + player.m_lookDir;
            player.FixedUpdate();
            return player.m_bodyAlpha;
        }
        // A distance of 0 or below counts as first person, so the body stays hidden (alpha 0)
        // although the camera is 1 m from the head; at 0.1 the distance check runs and the body
        // shows.
        Assert.Equal(0f, BodyAlpha(0f));
        Assert.Equal(0f, BodyAlpha(-1f));
        Assert.Equal(1f, BodyAlpha(0.1f));
        Configs.CameraFirstPerson.Value = FirstPersonMode.Disabled;
        // With first person disabled, a distance of 0 no longer hides the body.
        Assert.Equal(1f, BodyAlpha(0f));
    }

    [Fact]
    public void ShipTiltStaysFiniteWithBothBoatLimitsZero()
    {
        Player player = Host.StartWorld();
        Board(player);
        Configs.CameraFirstPerson.Value = FirstPersonMode.Always;
        // With the maximum and the boat maximum both 0, two frames on a ship must leave no NaN or
        // infinity in the camera's height or forward direction.
        Engine.RunFrames(2);
        Assert.True(float.IsFinite(Cam.transform.position.y));
        Assert.True(float.IsFinite(Cam.transform.forward.y));
    }

    [Fact]
    public void ShipControlsMoveToTheCornerNearTheCamera()
    {
        Player player = Host.StartWorld();
        Board(player);
        RectTransform controls = (RectTransform)Hud.instance.m_shipControlsRoot.transform;
        Vector2 anchor = controls.anchorMin, position = controls.anchoredPosition;
        // At 2 m the controls move to the bottom-right corner, with anchor and pivot at (1, 0) and
        // an offset of (-100, 30); at 3 m they go back to the anchor and position saved before.
        Cam.m_distance = 2f;
        Engine.RunFrames();
        Assert.True(controls.anchorMin == new Vector2(1f, 0f) && controls.pivot == new Vector2(1f, 0f));
        Assert.True(controls.anchoredPosition == new Vector2(-100f, 30f));
        Cam.m_distance = 3f;
        Engine.RunFrames();
        Assert.True(controls.anchorMin == anchor && controls.anchoredPosition == position);
    }

    [Fact]
    public void ShipControlsMoveOnlyWithinEachThreshold()
    {
        Player player = Host.StartWorld();
        Board(player);
        RectTransform controls = (RectTransform)Hud.instance.m_shipControlsRoot.transform;
        // Sets the option and the distance, runs a frame, and reports whether the controls sit in
        // the corner.
        bool Moved(RepositionShipControls when, float distance)
        {
            Configs.CameraZoomRepositionShipControls.Value = when;
            Cam.m_distance = distance;
            Engine.RunFrames();
            return controls.anchorMin == new Vector2(1f, 0f);
        }
        // Never: no move even at 0. FirstPerson: only at 0, not at 0.1. NearCamera: up to 2.5 but
        // not 2.6. Always: even at 6. Leaving the ship puts them back whatever the option.
        Assert.False(Moved(RepositionShipControls.Never, 0f));
        Assert.True(Moved(RepositionShipControls.FirstPerson, 0f));
        Assert.False(Moved(RepositionShipControls.FirstPerson, 0.1f));
        Assert.True(Moved(RepositionShipControls.NearCamera, 2.5f));
        Assert.False(Moved(RepositionShipControls.NearCamera, 2.6f));
        Assert.True(Moved(RepositionShipControls.Always, 6f));
        player.m_attachedToShip = false;
        Engine.RunFrames();
        Assert.False(controls.anchorMin == new Vector2(1f, 0f));
    }
}
