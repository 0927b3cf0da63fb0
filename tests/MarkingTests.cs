using System;
using System.Collections.Generic;
using OreWeakSpots;
using UnityEngine;
using Xunit;

public class MarkingTests : Harness
{
    private static BoxCollider PartUnder(World w, Vector3 spot) => w.Copper.GetComponentsInChildren<BoxCollider>()[spot.x < 0f ? 0 : 1];

    [Fact]
    public void AimingPlacesSpotCountSpotsOnTheSurfaceInReachAndApart()
    {
        World w = Start();
        Plugin.SpotCount.Value = 4;
        // Part of the face lies farther than this from the eyes.
        Plugin.MaxDistance.Value = 2.2f;
        Mark(w);
        // A crowded try waits half a second for the next one.
        w.Run(3f);
        List<Vector3> spots = w.Spots();

        Assert.Contains("Marcando rock4_copper $piece_deposit_copper (MineRock5) com 4 pontos fracos.", Log);
        Assert.Equal(4, spots.Count);
        for (int i = 0; i < spots.Count; i++)
        {
            Bounds b = PartUnder(w, spots[i]).bounds;
            Vector3 s = spots[i];
            bool onFace = Math.Abs(s.z - b.min.z) < 0.001f || Math.Abs(s.x - b.min.x) < 0.001f || Math.Abs(s.x - b.max.x) < 0.001f || Math.Abs(s.y - b.max.y) < 0.001f;
            Assert.True(onFace && s.x >= b.min.x - 0.001f && s.x <= b.max.x + 0.001f && s.y >= b.min.y && s.y <= b.max.y + 0.001f, "off the rock: " + s);
            Assert.InRange(Vector3.Distance(w.Player.GetEyePoint(), s), 0f, Plugin.MaxDistance.Value);
            // Spacing is measured to the other spots' orbs, which stand up to 0.06 m off the surface.
            for (int j = 0; j < i; j++) Assert.InRange(Vector3.Distance(spots[i], spots[j]), Plugin.MinSpacing.Value - 0.06f, 100f);
        }
    }

    [Fact]
    public void ASpotReopensElsewhereAfterItsLifetimeAndWhenItsSurfaceGoes()
    {
        World w = Start();
        Plugin.SpotCount.Value = 1;
        Plugin.SpotLifetime.Value = 2f;
        w.AimAt(World.Face);
        w.Run(0.5f);
        Vector3 first = Assert.Single(w.Spots());
        w.Run(1f);
        Assert.Equal(first, Assert.Single(w.Spots()));

        Plugin.SpotLifetime.Value = 100f;
        w.Run(1.5f);
        Vector3 second = Assert.Single(w.Spots());
        Assert.NotEqual(first, second);

        PartUnder(w, second).enabled = false;
        w.Run(0.5f);
        Vector3 third = Assert.Single(w.Spots());
        Assert.NotEqual(second.x < 0f, third.x < 0f);
    }

    [Fact]
    public void AWallBetweenTheEyesAndTheRockKeepsSpotsOffWhatItHides()
    {
        World w = Start();
        GameObject wall = new GameObject("wall");
        wall.transform.position = new Vector3(-0.4f, 1.1f, 1f);
        wall.AddComponent<BoxCollider>().size = new Vector3(0.8f, 1f, 0.05f);
        Mark(w);
        w.Run(2f);

        Assert.NotEmpty(w.Spots());
        Assert.All(w.Spots(), s => Assert.True(s.x >= 0f, "behind the wall: " + s));
    }

    [Fact]
    public void TheSpotsClearOnEachOfTheFiveConditions()
    {
        var conditions = new (string, Action<World>)[]
        {
            ("walked 12 m off", w => w.Player.transform.position = new Vector3(0f, 0f, -12f)),
            ("ActiveDuration with no hit nor aim", w => { Plugin.ActiveDuration.Value = 1f; w.AimAt(new Vector3(0f, 20f, 0f)); }),
            ("pickaxe put away", w => w.Player.m_rightItem = null),
            ("Enabled off", w => Plugin.Enabled.Value = false),
            ("rock destroyed", w => { w.Copper.m_health = 1f; w.Swing(w.Copper.Damage, World.Face); }),
        };
        foreach (var (name, condition) in conditions)
        {
            World w = Start();
            Assert.NotEmpty(Mark(w));
            condition(w);
            w.Run(1.5f);
            Assert.True(w.Spots().Count == 0, name);
        }
    }
}
