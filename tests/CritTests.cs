using System;
using System.Collections.Generic;
using System.Linq;
using OreWeakSpots;
using UnityEngine;
using Xunit;

public class CritTests : Harness
{
    [Fact]
    public void ABlowOnASpotIsACrit()
    {
        World w = Start();
        Plugin.CritMultiplier.Value = 3f;
        Vector3 spot = Mark(w)[0];
        HitData hit = w.Swing(w.Copper.Damage, spot);

        Assert.Equal(60f, hit.m_damage.m_pickaxe);
        Assert.Equal(5f, hit.m_damage.m_blunt);
        Assert.Equal(400f - 65f, w.Copper.m_health);
        Assert.Contains(Engine.GameObjects, g => g.name == "OreWeakSpots_Burst" && g.GetComponent<CritBurst>() != null);
        w.Run(1f);
        Assert.DoesNotContain(spot, w.Spots());
    }

    [Fact]
    public void NoCritFarFromTheSpotsNorOnTheFirstBlowOfANewOre()
    {
        World w = Start();
        List<Vector3> spots = Mark(w);
        Assert.Equal(20f, w.Swing(w.Copper.Damage, w.AwayFromSpots()).m_damage.m_pickaxe);

        Assert.Equal(20f, w.Swing(w.Silver.Damage, new Vector3(5f, 0.7f, 1.9f)).m_damage.m_pickaxe);
        Assert.Contains("Marcando silvervein $piece_deposit_silvervein (MineRock)", Log);
        // The copper is a new ore again: a blow where its spot stood only marks it.
        Assert.Equal(20f, w.Swing(w.Copper.Damage, spots[0]).m_damage.m_pickaxe);
    }

    [Fact]
    public void EveryCopyOfACritInItsFrameCritsToo()
    {
        World w = Start();
        Vector3 spot = Mark(w)[0];
        Vector3 away = w.AwayFromSpots();
        Assert.Equal(40f, w.Swing(w.Copper.Damage, spot).m_damage.m_pickaxe);
        Assert.Equal(40f, w.Swing(w.Copper.Damage, away).m_damage.m_pickaxe);
        w.Run(World.Frame);
        Assert.Equal(20f, w.Swing(w.Copper.Damage, away).m_damage.m_pickaxe);
    }

    [Fact]
    public void BlowsByOthersOrWithOtherToolsAreIgnored()
    {
        World w = Start();
        Vector3 spot = Mark(w)[0];
        HitData axe = w.Swing(w.Copper.Damage, spot, Skills.SkillType.Axes);
        HitData other = w.Swing(w.Copper.Damage, spot, Skills.SkillType.Pickaxes, w.Other);

        Assert.Equal(20f, axe.m_damage.m_chop);
        Assert.Equal(20f, other.m_damage.m_pickaxe);
        Assert.Contains("ignorado, ferramenta não é picareta (Axes)", Log);
        Assert.Contains("ignorado, golpe não é do jogador local (Greydwarf(Clone))", Log);
        Assert.Contains(spot, w.Spots());
    }

    [Fact]
    public void TheOreRules()
    {
        World w = Start();
        w.Stone.m_health = 1000f;
        bool IsOre(Action<HitData> damage)
        {
            int from = Log.Length;
            w.Swing(damage, World.Face);
            return Log.Substring(from).Contains(": aceito");
        }

        // Excluded comes first, even with AllRocks on.
        Plugin.AllRocks.Value = true;
        Plugin.Excluded.Value = "silver, copper";
        Assert.False(IsOre(w.Copper.Damage));
        Assert.True(IsOre(w.Stone.Damage));
        // A Destructible immune to the pickaxe, or hurt by axes, is not rock.
        w.Stone.m_damages.m_pickaxe = HitData.DamageModifier.Immune;
        Assert.False(IsOre(w.Stone.Damage));
        w.Stone.m_damages.m_pickaxe = HitData.DamageModifier.Normal;
        w.Stone.m_damages.m_chop = HitData.DamageModifier.Normal;
        Assert.False(IsOre(w.Stone.Damage));
        w.Stone.m_damages.m_chop = HitData.DamageModifier.Immune;

        // OreNames matches part of a name and skips empty entries.
        Plugin.AllRocks.Value = false;
        Plugin.Excluded.Value = "";
        Plugin.OreNames.Value = "copper, ,tin";
        Assert.False(IsOre(w.Stone.Damage));
        Plugin.OreNames.Value = "ock_";
        Assert.True(IsOre(w.Stone.Damage));

        // Else the drops decide: ore other than Stone, also through what the rock turns into.
        Plugin.OreNames.Value = "";
        Assert.True(IsOre(w.Copper.Damage));
        w.Silver.m_dropItems.m_drops[0] = new DropTable.DropData { m_item = w.Prefab("Stone") };
        Assert.False(IsOre(w.Silver.Damage));
        GameObject tin = w.Prefab("TinOre");
        DropTable table = w.Stone.GetComponent<DropOnDestroyed>().m_dropWhenDestroyed;
        table.m_drops[0] = new DropTable.DropData { m_item = tin };
        Assert.True(IsOre(w.Stone.Damage));
        table.m_drops.Clear();
        GameObject pile = w.Prefab("rock3_frac");
        pile.AddComponent<MineRock5>().m_dropItems.m_drops.Add(new DropTable.DropData { m_item = tin });
        w.Stone.m_spawnWhenDestroyed = pile;
        Assert.True(IsOre(w.Stone.Damage));
    }
}
